// Stand-in for Unity's RaycastResult (UnityEngine.EventSystems): one hit of a UI raycast.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Unlike Unity's RaycastResult, this stub has no worldNormal, sortingLayer or sortingOrder
    /// fields.
    /// </summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int index;
        public int depth;
        public Vector3 worldPosition;
        public Vector2 screenPosition;

        public bool isValid
        {
            get { return module != null && gameObject != null; }
        }

        public void Clear()
        {
            this = default(RaycastResult);
        }
    }
}
