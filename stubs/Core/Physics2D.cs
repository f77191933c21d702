// Stand-in for Unity's engine (UnityEngine): 2D colliders, rigidbodies, queries and trigger messages (no real simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Mimics Unity's 2D physics API without real simulation. Colliders and bodies add themselves
    /// to static lists when registered, and every query first keeps only enabled, live, active
    /// colliders on matching layers, optionally leaving out triggers. The queries then test shapes
    /// that are treated as axis-aligned. StepBodies moves bodies by their velocity, and
    /// StepTriggers sends trigger messages. Between calls, StepTriggers remembers which pairs
    /// touched so it can choose between enter and stay, and ResetState clears those pairs and both
    /// lists.
    /// </summary>
    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2
    }

    public class Rigidbody2D : Component
    {
        internal static readonly List<Rigidbody2D> s_All = new List<Rigidbody2D>();

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public Vector2 velocity { get; set; }
        public bool simulated { get; set; } = true;

        internal override void Register() { s_All.Add(this); }

        internal override void Unregister() { s_All.Remove(this); }
    }

    public abstract class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_All = new List<Collider2D>();

        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }

        public Rigidbody2D attachedRigidbody { get { return m_GameObject == null ? null : m_GameObject.GetComponentInParent<Rigidbody2D>(); } }

        internal Vector2 WorldCenter
        {
            get
            {
                Transform t = transform;
                Vector3 s = t.lossyScale;
                Vector3 p = t.position;
                return new Vector2(p.x + offset.x * s.x, p.y + offset.y * s.y);
            }
        }

        internal abstract bool IsCircle { get; }
        internal abstract Vector2 HalfExtents { get; }

        internal float WorldRadius { get { return HalfExtents.x; } }

        public Bounds bounds
        {
            get
            {
                Vector2 h = HalfExtents;
                return new Bounds(new Vector3(WorldCenter.x, WorldCenter.y, transform.position.z), new Vector3(h.x * 2f, h.y * 2f, 0f));
            }
        }

        public Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 c = WorldCenter;
            if (IsCircle)
            {
                Vector2 d = position - c;
                float r = WorldRadius;
                return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
            }
            Vector2 h = HalfExtents;
            return new Vector2(Mathf.Clamp(position.x, c.x - h.x, c.x + h.x), Mathf.Clamp(position.y, c.y - h.y, c.y + h.y));
        }

        internal override void Register() { s_All.Add(this); }

        internal override void Unregister() { s_All.Remove(this); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool IsCircle { get { return false; } }

        /// <summary>
        /// The transform's rotation is ignored, so the box stays axis-aligned, unlike Unity, where
        /// a BoxCollider2D turns with its object.
        /// </summary>
        internal override Vector2 HalfExtents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * s.x) * 0.5f, Math.Abs(size.y * s.y) * 0.5f);
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool IsCircle { get { return true; } }

        internal override Vector2 HalfExtents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
                return new Vector2(r, r);
            }
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask mask)
        {
            layerMask = mask;
            useLayerMask = true;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public float distance { get; set; }
    }

    public static class Physics2D
    {
        public const int AllLayers = -1;

        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesStartInColliders { get; set; } = true;

        private static HashSet<long> s_Pairs = new HashSet<long>();

        internal static void ResetState()
        {
            s_Pairs.Clear();
            Collider2D.s_All.Clear();
            Rigidbody2D.s_All.Clear();
        }

        private static bool Usable(Collider2D c)
        {
            GameObject go = c.m_GameObject;
            return !c.m_Destroyed && c.m_Enabled && go != null && go.IsLive && go.activeInHierarchy;
        }

        private static List<Collider2D> Candidates(int layerMask, bool triggers)
        {
            List<Collider2D> r = new List<Collider2D>();
            foreach (Collider2D c in Collider2D.s_All)
            {
                if (Usable(c) && (layerMask & (1 << c.m_GameObject.layer)) != 0 && (triggers || !c.isTrigger))
                {
                    r.Add(c);
                }
            }
            return r;
        }

        private static List<Collider2D> Candidates(ContactFilter2D f) { return Candidates(f.useLayerMask ? (int)f.layerMask : -1, f.useTriggers); }

        internal static bool ShapeContains(Collider2D c, Vector2 p)
        {
            Vector2 center = c.WorldCenter;
            if (c.IsCircle)
            {
                float r = c.WorldRadius;
                return (p - center).sqrMagnitude <= r * r;
            }
            Vector2 h = c.HalfExtents;
            return Math.Abs(p.x - center.x) <= h.x && Math.Abs(p.y - center.y) <= h.y;
        }

        private static bool CircleHits(Collider2D c, Vector2 p, float radius)
        {
            Vector2 cp = c.ClosestPoint(p);
            return (cp - p).sqrMagnitude <= radius * radius || ShapeContains(c, p);
        }

        private static bool BoxHits(Collider2D c, Vector2 center, Vector2 half)
        {
            Vector2 cc = c.WorldCenter;
            if (c.IsCircle)
            {
                Vector2 q = new Vector2(Mathf.Clamp(cc.x, center.x - half.x, center.x + half.x), Mathf.Clamp(cc.y, center.y - half.y, center.y + half.y));
                float r = c.WorldRadius;
                return (q - cc).sqrMagnitude <= r * r;
            }
            Vector2 h = c.HalfExtents;
            return Math.Abs(cc.x - center.x) <= h.x + half.x && Math.Abs(cc.y - center.y) <= h.y + half.y;
        }

        internal static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (a.IsCircle)
            {
                return CircleHits(b, a.WorldCenter, a.WorldRadius);
            }
            return BoxHits(b, a.WorldCenter, a.HalfExtents);
        }

        /// <summary>
        /// The query angle only swaps width and height when the angle modulo 180 lies between 45
        /// and 135 degrees, where Unity tests a truly rotated box. For example, size (4, 2) gives
        /// half extents (2, 1) at 30 degrees and (1, 2) at 90 degrees.
        /// </summary>
        private static Vector2 BoxHalf(Vector2 size, float angle)
        {
            float a = Math.Abs(angle % 180f);
            if (a > 45f && a < 135f)
            {
                return new Vector2(Math.Abs(size.y) * 0.5f, Math.Abs(size.x) * 0.5f);
            }
            return new Vector2(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f);
        }

        private static int Fill(List<Collider2D> hits, Collider2D[] results)
        {
            int n = Math.Min(hits.Count, results == null ? 0 : results.Length);
            for (int i = 0; i < n; i++)
            {
                results[i] = hits[i];
            }
            return n;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) { return OverlapCircleAll(point, radius, AllLayers); }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            return Candidates(layerMask, queriesHitTriggers).FindAll(c => CircleHits(c, point, radius)).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask)
        {
            return Fill(Candidates(layerMask, queriesHitTriggers).FindAll(c => CircleHits(c, point, radius)), results);
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            Vector2 half = BoxHalf(size, angle);
            return Candidates(layerMask, queriesHitTriggers).FindAll(c => BoxHits(c, point, half)).ToArray();
        }

        public static int OverlapBox(Vector2 point, Vector2 size, float angle, ContactFilter2D contactFilter, Collider2D[] results)
        {
            Vector2 half = BoxHalf(size, angle);
            return Fill(Candidates(contactFilter).FindAll(c => BoxHits(c, point, half)), results);
        }

        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (collider == null || !Usable(collider))
            {
                return 0;
            }
            return Fill(Candidates(contactFilter).FindAll(c => c != collider && Overlaps(collider, c)), results);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] all = RaycastAll(origin, direction, distance, layerMask);
            return all.Length > 0 ? all[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 d = direction.normalized;
            if (d == Vector2.zero)
            {
                return hits.ToArray();
            }
            foreach (Collider2D c in Candidates(layerMask, queriesHitTriggers))
            {
                float t;
                if (!RayHit(c, origin, d, out t) || t > distance)
                {
                    continue;
                }
                RaycastHit2D h = new RaycastHit2D();
                h.collider = c;
                h.distance = t;
                hits.Add(h);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        private static bool RayHit(Collider2D c, Vector2 o, Vector2 d, out float t)
        {
            t = 0f;
            if (ShapeContains(c, o))
            {
                return queriesStartInColliders;
            }
            Vector2 center = c.WorldCenter;
            if (c.IsCircle)
            {
                float r = c.WorldRadius;
                Vector2 m = o - center;
                float b = Vector2.Dot(m, d);
                float cc = m.sqrMagnitude - r * r;
                float disc = b * b - cc;
                if (disc < 0f)
                {
                    return false;
                }
                t = -b - (float)Math.Sqrt(disc);
                return t >= 0f;
            }
            Vector2 h = c.HalfExtents;
            float tmin = 0f, tmax = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float lo = center[i] - h[i], hi = center[i] + h[i];
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo || o[i] > hi)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo - o[i]) / d[i], t2 = (hi - o[i]) / d[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            t = tmin;
            return tmin <= tmax;
        }

        internal static Collider2D TopmostAt(Vector2 point)
        {
            Collider2D best = null;
            int bestOrder = int.MinValue;
            foreach (Collider2D c in Candidates(AllLayers, queriesHitTriggers))
            {
                if (!ShapeContains(c, point))
                {
                    continue;
                }
                SpriteRenderer sr = c.m_GameObject.GetComponent<SpriteRenderer>();
                int order = sr != null ? sr.sortingOrder : int.MinValue;
                if (best == null || order > bestOrder || (order == bestOrder && c.m_GameObject.m_InstanceID > best.m_GameObject.m_InstanceID))
                {
                    best = c;
                    bestOrder = order;
                }
            }
            return best;
        }

        /// <summary>
        /// Only adds velocity times dt to the position, unlike Unity, which also applies gravity,
        /// drag and collision response to dynamic bodies.
        /// </summary>
        internal static void StepBodies(float dt)
        {
            foreach (Rigidbody2D rb in Rigidbody2D.s_All.ToArray())
            {
                GameObject go = rb.m_GameObject;
                if (rb.m_Destroyed || !go.IsLive || !go.activeInHierarchy || !rb.simulated || rb.bodyType == RigidbodyType2D.Static)
                {
                    continue;
                }
                Vector2 v = rb.velocity;
                if (v.x != 0f || v.y != 0f)
                {
                    rb.transform.position += new Vector3(v.x * dt, v.y * dt, 0f);
                }
            }
        }

        internal static void StepTriggers()
        {
            List<Collider2D> live = Candidates(AllLayers, true);
            Rigidbody2D[] bodies = new Rigidbody2D[live.Count];
            Vector2[] centers = new Vector2[live.Count];
            Vector2[] halves = new Vector2[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                bodies[i] = live[i].attachedRigidbody;
                centers[i] = live[i].WorldCenter;
                halves[i] = live[i].HalfExtents;
            }
            HashSet<long> now = new HashSet<long>();
            List<KeyValuePair<int, int>> events = new List<KeyValuePair<int, int>>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!(a.isTrigger || b.isTrigger) || (bodies[i] == null && bodies[j] == null))
                    {
                        continue;
                    }
                    if (a.m_GameObject == b.m_GameObject || (bodies[i] != null && bodies[i] == bodies[j]))
                    {
                        continue;
                    }
                    if (Math.Abs(centers[i].x - centers[j].x) <= halves[i].x + halves[j].x && Math.Abs(centers[i].y - centers[j].y) <= halves[i].y + halves[j].y && Overlaps(a, b))
                    {
                        events.Add(new KeyValuePair<int, int>(i, j));
                    }
                }
            }
            foreach (KeyValuePair<int, int> e in events)
            {
                Collider2D a = live[e.Key], b = live[e.Value];
                if (!Usable(a) || !Usable(b))
                {
                    continue;
                }
                long key = PairKey(a, b);
                now.Add(key);
                string msg = s_Pairs.Contains(key) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Deliver(a, b, bodies[e.Key], msg);
                Deliver(b, a, bodies[e.Value], msg);
            }
            // Pairs that stopped touching are simply dropped from the set, so OnTriggerExit2D is
            // never sent here, unlike Unity.
            s_Pairs = now;
        }

        private static void Deliver(Collider2D self, Collider2D other, Rigidbody2D body, string msg)
        {
            if (!Usable(self) || !Usable(other))
            {
                return;
            }
            Host.SendToObject(self.m_GameObject, msg, other, true);
            if (body != null && body.m_GameObject != self.m_GameObject && Usable(other))
            {
                Host.SendToObject(body.m_GameObject, msg, other, true);
            }
        }

        private static long PairKey(Collider2D a, Collider2D b)
        {
            long x = Math.Min(a.m_InstanceID, b.m_InstanceID), y = Math.Max(a.m_InstanceID, b.m_InstanceID);
            return (x << 32) | (uint)y;
        }
    }
}
