// Stand-in for Unity's Animator and its helpers (AnimatorStateInfo, AnimatorControllerParameter(+Type),
// RuntimeAnimatorController, StateMachineBehaviour, Motion): the animator holds the parameters set on it and the state
// last played; that state's normalizedTime grows from 0 to 1 over its clip's length (1 s when the controller has no clip
// of that name), counted on Time.time, so code that waits on a state goes on. No controller graph runs.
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

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public enum AnimatorCullingMode
    {
        AlwaysAnimate = 0,
        CullUpdateTransforms = 1,
        CullCompletely = 2
    }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public struct AnimatorStateInfo
    {
        int m_FullPath;
        int m_Name;
        int m_Tag;
        float m_NormalizedTime;
        float m_Length;
        float m_Speed;
        bool m_Loop;

        internal AnimatorStateInfo(int nameHash, float normalizedTime, float length, float speed, bool loop)
        {
            m_Name = nameHash;
            m_FullPath = nameHash;
            m_Tag = 0;
            m_NormalizedTime = normalizedTime;
            m_Length = length;
            m_Speed = speed;
            m_Loop = loop;
        }

        public int fullPathHash => m_FullPath;
        public int shortNameHash => m_Name;
        public int nameHash => m_FullPath;
        public int tagHash => m_Tag;
        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;
        public float speed => m_Speed;
        public float speedMultiplier => 1f;
        public bool loop => m_Loop;

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return h == m_Name || h == m_FullPath;
        }

        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_Tag;
    }

    /// <summary>Base of animation clips (Unity's Motion).</summary>
    public class Motion : Object
    {
        public Motion() { }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_Clips = new AnimationClip[0];

        public RuntimeAnimatorController() { }

        /// <summary>The clips of the controller; a state's length is that of the clip named like it.</summary>
        public AnimationClip[] animationClips
        {
            get { return m_Clips ?? (m_Clips = new AnimationClip[0]); }
            set { m_Clips = value ?? new AnimationClip[0]; }
        }
    }

    /// <summary>
    /// Nothing in this stub calls these, while Unity calls them as the controller's states are
    /// entered, updated and left.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    public class Animator : Behaviour
    {
        const float DefaultStateLength = 1f;

        static readonly Dictionary<int, string> s_HashNames = new Dictionary<int, string>();
        static readonly uint[] s_Crc = MakeCrcTable();

        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        [SerializeField] bool m_ApplyRootMotion;
        [SerializeField] AnimatorUpdateMode m_UpdateMode = AnimatorUpdateMode.Normal;
        [SerializeField] AnimatorCullingMode m_CullingMode = AnimatorCullingMode.AlwaysAnimate;

        // Parameters by name hash: their type and value (float, int or bool; a trigger is a bool).
        [NonSerialized] Dictionary<int, KeyValuePair<AnimatorControllerParameterType, object>> m_Params;
        [NonSerialized] List<int> m_ParamOrder;
        [NonSerialized] int m_State;
        [NonSerialized] float m_StateStartTime;
        [NonSerialized] float m_StateStartNormalized;

        static uint[] MakeCrcTable()
        {
            var t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        /// <summary>The CRC-32 of the UTF-8 name, as an int (the same number every run).</summary>
        public static int StringToHash(string name)
        {
            if (name == null) name = "";
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name)) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int h = (int)(crc ^ 0xFFFFFFFFu);
            lock (s_HashNames) s_HashNames[h] = name;
            return h;
        }

        static string HashName(int hash)
        {
            lock (s_HashNames)
            {
                string n;
                return s_HashNames.TryGetValue(hash, out n) ? n : hash.ToString();
            }
        }

        public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller; } set { m_Controller = value; } }
        public bool applyRootMotion { get { return m_ApplyRootMotion; } set { m_ApplyRootMotion = value; } }
        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }
        public AnimatorCullingMode cullingMode { get { return m_CullingMode; } set { m_CullingMode = value; } }
        public bool isInitialized => true;
        /// <summary>
        /// Fixed at 1 here, while Unity gives the number of layers in the assigned controller.
        /// </summary>
        public int layerCount => 1;

        float Now => m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        public float speed
        {
            get { return m_Speed; }
            set
            {
                // Keep the current state's progress; only its rate changes from here on.
                m_StateStartNormalized = CurrentNormalizedTime();
                m_StateStartTime = Now;
                m_Speed = value;
            }
        }

        Dictionary<int, KeyValuePair<AnimatorControllerParameterType, object>> Params
        {
            get
            {
                if (m_Params == null)
                {
                    m_Params = new Dictionary<int, KeyValuePair<AnimatorControllerParameterType, object>>();
                    m_ParamOrder = new List<int>();
                }
                return m_Params;
            }
        }

        /// <summary>
        /// Any id becomes a new parameter here, while Unity only knows the controller's parameters
        /// and logs a warning for one that does not exist.
        /// </summary>
        void Set(int id, AnimatorControllerParameterType type, object value)
        {
            if (!Params.ContainsKey(id)) m_ParamOrder.Add(id);
            m_Params[id] = new KeyValuePair<AnimatorControllerParameterType, object>(type, value);
        }

        T Get<T>(int id)
        {
            KeyValuePair<AnimatorControllerParameterType, object> p;
            if (Params.TryGetValue(id, out p) && p.Value is T) return (T)p.Value;
            if (p.Value != null && typeof(T) == typeof(float)) return (T)(object)Convert.ToSingle(p.Value);
            if (p.Value != null && typeof(T) == typeof(int)) return (T)(object)Convert.ToInt32(p.Value);
            return default(T);
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(id, AnimatorControllerParameterType.Float, value);
        /// <summary>
        /// dampTime and deltaTime are ignored, so the value is set at once, while Unity moves the
        /// parameter toward it over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(id, AnimatorControllerParameterType.Int, value);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(id, AnimatorControllerParameterType.Bool, value);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);

        /// <summary>Sets the trigger; it stays set until ResetTrigger (no controller consumes it).</summary>
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, true);
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => Set(id, AnimatorControllerParameterType.Trigger, false);

        /// <summary>The parameters set on this animator so far, in the order first set.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var d = Params;
                var list = new List<AnimatorControllerParameter>();
                foreach (int id in m_ParamOrder)
                {
                    var p = d[id];
                    var acp = new AnimatorControllerParameter { name = HashName(id), type = p.Key };
                    if (p.Value is float f) acp.defaultFloat = f;
                    if (p.Value is int i) acp.defaultInt = i;
                    if (p.Value is bool b && p.Key == AnimatorControllerParameterType.Bool) acp.defaultBool = b;
                    list.Add(acp);
                }
                return list.ToArray();
            }
        }

        public int parameterCount => Params.Count;

        public void Play(string stateName) => Play(StringToHash(stateName), -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(StringToHash(stateName), layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);

        /// <summary>Starts the state at normalizedTime (from 0 when not given, or when it is the state already playing: where it is).</summary>
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (float.IsNegativeInfinity(normalizedTime))
                normalizedTime = stateNameHash == m_State ? CurrentNormalizedTime() : 0f;
            // Any hash is taken as the state here, while Unity logs a warning and keeps the
            // current state when the controller has no such state.
            m_State = stateNameHash;
            m_StateStartNormalized = normalizedTime;
            m_StateStartTime = Now;
        }

        /// <summary>
        /// The transition duration is ignored, so the state switches at once, while Unity blends
        /// between the two states over that time.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) => Play(stateName, -1, 0f);
        public void CrossFade(int stateNameHash, float transitionDuration) => Play(stateNameHash, -1, 0f);
        public void CrossFade(string stateName, float transitionDuration, int layer) => Play(stateName, layer, 0f);
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) => Play(stateName, layer, normalizedTime);

        float StateLength(int stateHash)
        {
            if (m_Controller != null)
            {
                foreach (AnimationClip clip in m_Controller.animationClips)
                {
                    if (clip != null && StringToHash(clip.name) == stateHash && clip.length > 0f) return clip.length;
                }
            }
            return DefaultStateLength;
        }

        float CurrentNormalizedTime()
        {
            float len = StateLength(m_State);
            // Progress is counted from the clock whether or not the component is enabled or
            // active, while Unity's animator does not advance while disabled.
            return m_StateStartNormalized + (Now - m_StateStartTime) * m_Speed / len;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float len = StateLength(m_State);
            // layerIndex is ignored and loop is always false here, while Unity reports the looping
            // of the state's clip.
            return new AnimatorStateInfo(m_State, CurrentNormalizedTime(), len, m_Speed, false);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(0, 0f, 0f, 1f, false);

        /// <summary>
        /// Always false, since CrossFade switches at once, while Unity gives true while a
        /// transition blends.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        public void Rebind()
        {
            m_Params = null;
            m_ParamOrder = null;
            m_State = 0;
            m_StateStartTime = Now;
            m_StateStartNormalized = 0f;
        }

        public void Update(float deltaTime)
        {
            // Moves the current state on by deltaTime, as a manual update does.
            if (deltaTime != 0f) m_StateStartNormalized += deltaTime * m_Speed / StateLength(m_State);
        }
    }
}
