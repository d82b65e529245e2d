// Stand-in for Unity's EventSystem (UnityEngine.EventSystems): current is the first enabled
// EventSystem; it keeps the selected GameObject (sending ISelectHandler/IDeselectHandler) and the
// drag threshold. RaycastAll finds nothing, since nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();
        private static bool s_ResetHooked;

        [SerializeField] private int m_DragThreshold = 10;
        private GameObject m_CurrentSelected;
        private bool m_Selecting;

        public static EventSystem current
        {
            get
            {
                s_Enabled.RemoveAll(e => e == null);
                return s_Enabled.Count > 0 ? s_Enabled[0] : null;
            }
            set
            {
                // An EventSystem not yet in the enabled list is put at its front here, even if
                // disabled; Unity logs an error for it and leaves current unchanged.
                if (value == null) return;
                s_Enabled.Remove(value);
                s_Enabled.Insert(0, value);
            }
        }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_Selecting; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A call made during another selection returns silently here, where Unity logs an
            // error. Unlike Unity, which sends select events only to active and enabled
            // behaviours, this sends them to every matching component.
            if (m_Selecting || selected == m_CurrentSelected) return;
            m_Selecting = true;
            try
            {
                GameObject previous = m_CurrentSelected;
                m_CurrentSelected = selected;
                if (previous != null)
                {
                    foreach (Component c in previous.GetComponents<Component>()) { IDeselectHandler h = c as IDeselectHandler; if (h != null) h.OnDeselect(pointer); }
                }
                if (selected != null)
                {
                    foreach (Component c in selected.GetComponents<Component>()) { ISelectHandler h = c as ISelectHandler; if (h != null) h.OnSelect(pointer); }
                }
            }
            finally
            {
                m_Selecting = false;
            }
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_ResetHooked)
            {
                s_ResetHooked = true;
                PlayerLoop.OnReset += () => s_Enabled.Clear();
            }
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
        }

        protected override void OnDisable()
        {
            s_Enabled.Remove(this);
            base.OnDisable();
        }
    }
}
