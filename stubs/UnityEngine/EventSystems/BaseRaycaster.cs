// Stand-in for Unity's BaseRaycaster (UnityEngine.EventSystems): a component that finds what lies
// under a pointer. Nothing is drawn, so the stand-in raycasters find nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        public abstract Camera eventCamera { get; }
    }
}
