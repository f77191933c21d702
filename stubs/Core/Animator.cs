// Stand-in for Unity's engine (UnityEngine): Animator driven by a controller described as data (states, transitions, root-motion velocity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6
    }

    public enum HumanBodyBones
    {
        Head = 10
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
        public bool defaultBool { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class AnimatorState
    {
        public string name;
        public float length = 1f;
        public Vector2 velocity;
        public bool loop = true;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public class AnimatorCondition
    {
        public string parameter;
        public AnimatorConditionMode mode;
        public float threshold;
    }

    public class AnimatorTransition
    {
        public string from;
        public string to;
        public List<AnimatorCondition> conditions = new List<AnimatorCondition>();
    }

    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
        public List<AnimatorState> states = new List<AnimatorState>();
        public List<AnimatorTransition> transitions = new List<AnimatorTransition>();

    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;

        public bool IsName(string name) { return m_Name != null && (name == m_Name || name == "Base Layer." + m_Name); }
    }

    public class Animator : Behaviour
    {
        internal static readonly List<Animator> s_All = new List<Animator>();

        private RuntimeAnimatorController m_Controller;
        private readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
        [NonSerialized]
        private AnimatorState m_State;
        [NonSerialized]
        private float m_StateTime;

        public bool applyRootMotion { get; set; }
        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                Rebind();
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return m_Controller == null ? new AnimatorControllerParameter[0] : m_Controller.parameters.ToArray(); }
        }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name ?? "")
                {
                    h = (h ^ c) * 16777619;
                }
                return h;
            }
        }

        private AnimatorControllerParameter Param(string name)
        {
            if (m_Controller == null || name == null)
            {
                return null;
            }
            foreach (AnimatorControllerParameter p in m_Controller.parameters)
            {
                if (p.name == name)
                {
                    return p;
                }
            }
            return null;
        }

        private string NameOf(int id)
        {
            if (m_Controller != null)
            {
                foreach (AnimatorControllerParameter p in m_Controller.parameters)
                {
                    if (StringToHash(p.name) == id)
                    {
                        return p.name;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A name that is not a declared parameter is dropped silently here; Unity logs a warning
        /// that the parameter does not exist.
        /// </summary>
        private void SetValue(string name, float value)
        {
            if (Param(name) != null)
            {
                m_Values[name] = value;
            }
        }

        private float GetValue(string name)
        {
            AnimatorControllerParameter p = Param(name);
            if (p == null)
            {
                return 0f;
            }
            if (m_Values.TryGetValue(name, out float v))
            {
                return v;
            }
            return p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : p.type == AnimatorControllerParameterType.Bool && p.defaultBool ? 1f : 0f;
        }

        public void SetBool(string name, bool value) { SetValue(name, value ? 1f : 0f); }
        public void SetBool(int id, bool value) { SetValue(NameOf(id), value ? 1f : 0f); }
        public void SetFloat(string name, float value) { SetValue(name, value); }
        public void SetTrigger(string name) { SetValue(name, 1f); }
        public void ResetTrigger(string name) { SetValue(name, 0f); }
        /// <summary>
        /// Always null in this stub; Unity returns the bone's Transform on a humanoid rig.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }

        public void Rebind()
        {
            m_Values.Clear();
            m_State = m_Controller != null && m_Controller.states.Count > 0 ? m_Controller.states[0] : null;
            m_StateTime = 0f;
        }

        public void Update(float deltaTime) { Tick(deltaTime, false); }

        private void EnsureState()
        {
            if (m_State == null && m_Controller != null && m_Controller.states.Count > 0)
            {
                m_State = m_Controller.states[0];
                m_StateTime = 0f;
            }
        }

        /// <summary>
        /// layerIndex is ignored because there is only one layer here; Unity returns the state of
        /// the requested layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureState();
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (m_State != null)
            {
                info.m_Name = m_State.name;
            }
            return info;
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            EnsureState();
            if (m_State == null)
            {
                return new AnimatorClipInfo[0];
            }
            AnimatorClipInfo ci = new AnimatorClipInfo();
            ci.clip = new AnimationClip { name = m_State.name, length = m_State.length };
            return new[] { ci };
        }

        private bool Holds(AnimatorCondition c)
        {
            float v = GetValue(c.parameter);
            switch (c.mode)
            {
                case AnimatorConditionMode.If: return v != 0f;
                case AnimatorConditionMode.IfNot: return v == 0f;
                case AnimatorConditionMode.Greater: return v > c.threshold;
                case AnimatorConditionMode.Less: return v < c.threshold;
                case AnimatorConditionMode.Equals: return v == c.threshold;
                default: return false;
            }
        }

        private void EvaluateTransitions()
        {
            if (m_Controller == null)
            {
                return;
            }
            foreach (AnimatorTransition t in m_Controller.transitions)
            {
                if (t.from != null && (m_State == null || t.from != m_State.name))
                {
                    continue;
                }
                if (t.from == null && m_State != null && t.to == m_State.name)
                {
                    continue;
                }
                bool ok = t.conditions == null || t.conditions.Count == 0 ? m_State != null && m_StateTime >= m_State.length : t.conditions.TrueForAll(Holds);
                if (!ok)
                {
                    continue;
                }
                AnimatorState target = m_Controller.states.Find(s => s.name == t.to);
                if (target == null)
                {
                    continue;
                }
                if (t.conditions != null)
                {
                    foreach (AnimatorCondition c in t.conditions)
                    {
                        AnimatorControllerParameter p = Param(c.parameter);
                        if (p != null && p.type == AnimatorControllerParameterType.Trigger)
                        {
                            m_Values[p.name] = 0f;
                        }
                    }
                }
                // The switch is instant, with no blending; in Unity a transition can have a
                // duration during which both states play.
                m_State = target;
                m_StateTime = 0f;
                return;
            }
        }

        internal void Tick(float dt, bool frame)
        {
            if (frame && (m_Destroyed || !m_Enabled || !m_GameObject.IsLive || !m_GameObject.activeInHierarchy))
            {
                return;
            }
            if (m_Controller == null)
            {
                return;
            }
            EnsureState();
            EvaluateTransitions();
            if (m_State == null)
            {
                return;
            }
            float before = m_StateTime;
            m_StateTime += dt * speed;
            if (frame && applyRootMotion && m_State.velocity != Vector2.zero)
            {
                // Root motion here is a fixed velocity per state, scaled by speed and frame time;
                // Unity derives it from the motion of the clip's animated root.
                Vector2 v = m_State.velocity * speed * Time.deltaTime;
                transform.position += new Vector3(v.x, v.y, 0f);
            }
            if (frame && m_State.events != null && m_State.events.Count > 0 && m_State.length > 0f)
            {
                AnimatorState s = m_State;
                foreach (AnimationEvent e in s.events)
                {
                    float t0 = before, t1 = m_StateTime;
                    bool hit = s.loop ? Math.Floor((t1 - e.time) / s.length) > Math.Floor((t0 - e.time) / s.length) : t0 < e.time && t1 >= e.time;
                    if (hit && e.functionName != null)
                    {
                        m_GameObject.SendMessage(e.functionName);
                    }
                }
            }
        }

        internal override void Register() { s_All.Add(this); }

        internal override void Unregister() { s_All.Remove(this); }
    }
}
