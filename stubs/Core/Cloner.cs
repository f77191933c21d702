// Stand-in for Unity's engine (UnityEngine): Instantiate, copying a hierarchy and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (srcRoot == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> created = new List<GameObject>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(srcRoot.m_Transform, null, map, created, pairs);
            root.name = srcRoot.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                CopyFields(p.Key, p.Value, map, 0);
                if (p.Key is Behaviour sb)
                {
                    ((Behaviour)p.Value).m_Enabled = sb.m_Enabled;
                }
            }

            Transform rt = root.m_Transform;
            Transform st = srcRoot.m_Transform;
            if (position.HasValue)
            {
                if (parent != null)
                {
                    rt.m_Parent = parent;
                    parent.m_Children.Add(rt);
                }
                rt.position = position.Value;
                rt.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (worldStays)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            else if (st.m_Parent != null)
            {
                rt.position = st.position;
                rt.rotation = st.rotation;
            }

            foreach (GameObject g in created)
            {
                g.m_Building = false;
            }
            Host.Refresh(root);
            return original is Component ? map[original] : root;
        }

        private static GameObject CopyTree(Transform src, Transform parent, Dictionary<Object, Object> map, List<GameObject> created, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject sg = src.m_GameObject;
            GameObject g = new GameObject(sg.name, false, src is RectTransform, true);
            created.Add(g);
            map[sg] = g;
            g.m_ActiveSelf = sg.m_ActiveSelf;
            g.layer = sg.layer;
            g.tag = sg.tag;
            Transform t = g.m_Transform;
            map[src] = t;
            t.m_LocalPosition = src.m_LocalPosition;
            t.m_LocalRotation = src.m_LocalRotation;
            t.m_LocalScale = src.m_LocalScale;
            if (src is RectTransform sr)
            {
                RectTransform dr = (RectTransform)t;
                dr.sizeDelta = sr.sizeDelta;
                dr.anchorMin = sr.anchorMin;
                dr.anchorMax = sr.anchorMax;
                dr.pivot = sr.pivot;
            }
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            foreach (Component c in sg.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (Transform child in src.m_Children)
            {
                if (!child.m_GameObject.m_Destroyed)
                {
                    CopyTree(child, t, map, created, pairs);
                }
            }
            return g;
        }

        private static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
                List<FieldInfo> r = new List<FieldInfo>();
                Assembly engine = typeof(Object).Assembly;
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform))
                    {
                        continue;
                    }
                    bool native = t.Assembly == engine;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly && !native || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
                        {
                            continue;
                        }
                        if (native || f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                        {
                            r.Add(f);
                        }
                    }
                }
                FieldInfo[] arr = r.ToArray();
                s_Fields[type] = arr;
                return arr;
            }
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                object v = CopyValue(f.GetValue(src), f.FieldType, map, depth);
                if (v != Skip)
                {
                    f.SetValue(dst, v);
                }
            }
        }

        private static bool IsUserSerializable(Type t)
        {
            string ns = t.Namespace ?? "";
            return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !ns.StartsWith("System", StringComparison.Ordinal);
        }

        private static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Delegate).IsAssignableFrom(declared))
            {
                return Skip;
            }
            // A UnityEvent field is replaced with a new, empty event instead of being copied,
            // unlike Unity, which copies its persistent listeners to the clone.
            if (IsEvent(declared) && !declared.IsAbstract && !declared.IsInterface)
            {
                return Activator.CreateInstance(declared, true);
            }
            if (v == null)
            {
                // A null list, array or serializable class field stays null in the copy, unlike
                // Unity, whose serializer gives the clone an empty instance instead.
                return typeof(Object).IsAssignableFrom(declared) || declared.IsArray || IsUserSerializable(declared) || IsList(declared) ? null : Skip;
            }
            if (v is Object uo)
            {
                return map.TryGetValue(uo, out Object m) ? m : uo;
            }
            Type t = v.GetType();
            if (t.IsValueType || v is string)
            {
                return v;
            }
            // Values nested deeper than this keep whatever the new object's constructor set. This
            // is not the same cutoff as Unity's serialization depth limit of 10, where Unity logs
            // a warning.
            if (depth > 8)
            {
                return Skip;
            }
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                Array a = (Array)v;
                Type et = t.GetElementType();
                Array r = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), et, map, depth + 1);
                    r.SetValue(e == Skip ? a.GetValue(i) : e, i);
                }
                return r;
            }
            if (IsList(t))
            {
                Type et = t.GetGenericArguments()[0];
                IList src = (IList)v;
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object item in src)
                {
                    object e = CopyValue(item, et, map, depth + 1);
                    r.Add(e == Skip ? item : e);
                }
                return r;
            }
            if (IsUserSerializable(t) || (t.Assembly == typeof(Object).Assembly && t.IsClass && t.GetConstructor(Type.EmptyTypes) != null && !(v is IEnumerable)))
            {
                object n;
                try
                {
                    n = Activator.CreateInstance(t, true);
                }
                catch (MissingMethodException)
                {
                    return Skip;
                }
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return Skip;
        }

        private static bool IsEvent(Type t)
        {
            for (Type x = t; x != null; x = x.BaseType)
            {
                if (x.Namespace == "UnityEngine.Events")
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
    }
}
