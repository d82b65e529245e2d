// Stand-in for Unity's ScriptableObject: a data asset; CreateInstance makes one, blanks its serialized
// fields (SerializationStandIn) and sends Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            return CreateAt(type, 0);
        }

        internal static ScriptableObject CreateAt(Type type, int fillDepth)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + (type == null ? "null" : type.FullName) + " couldn't be created because it is not a ScriptableObject type.");
                return null;
            }
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            // Unlike Unity, where a new instance's object-reference fields stay null, this stub
            // fills them with placeholder GameObjects, components or nested assets.
            SerializationStandIn.FillFields(so, null, fillDepth);
            Lifecycle.Call(so, "Awake");
            Lifecycle.Call(so, "OnEnable");
            return so;
        }
    }
}
