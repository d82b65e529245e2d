// Stand-in for Unity's GraphicRaycaster (UnityEngine.UI): the canvas's raycaster; nothing is drawn,
// so its raycasts find nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics = true;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = GetComponent<Canvas>();
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return c.worldCamera;
            }
        }
    }
}
