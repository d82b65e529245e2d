// Stand-in for Unity's UIBehaviour (UnityEngine.EventSystems): the base of every UI component.
// The message methods are empty virtuals, so UI classes (and the game's subclasses) may override
// them as they do in Unity; the engine calls them by name like any MonoBehaviour message.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }

        public bool IsDestroyed()
        {
            return this == null;
        }
    }
}
