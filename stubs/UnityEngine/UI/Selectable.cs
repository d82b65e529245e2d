// Stand-in for Unity's Selectable (UnityEngine.UI): the base of Button, Toggle, InputField,
// Dropdown, Slider and Scrollbar. Holds interactable and targetGraphic, tracks pointer and selection
// state from the events sent to it, Select() selects it in the current EventSystem, and
// FindSelectableOn* pick the nearest interactable Selectable in that direction (by position).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        private Graphic m_TargetGraphic;
        private bool m_PointerInside;
        private bool m_PointerDown;
        private bool m_HasSelection;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        // The Graphic set on it, or else the Graphic on its own GameObject (what Unity's editor
        // assigns when the component is added).
        public Graphic targetGraphic
        {
            get { return m_TargetGraphic != null ? m_TargetGraphic : GetComponent<Graphic>(); }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        protected bool isPointerInside { get { return m_PointerInside; } }
        protected bool isPointerDown { get { return m_PointerDown; } }
        protected bool hasSelection { get { return m_HasSelection; } }

        // Interactable, and no CanvasGroup above it turns interaction off.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null || system.alreadySelecting) return;
            system.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Unity measures from the points on each rect's edge that face dir and skips Selectables
        /// whose navigation is None, but this stub uses transform positions.
        /// </summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            foreach (Selectable s in FindObjectsOfType<Selectable>())
            {
                if (s == this || !s.IsInteractable() || !s.isActiveAndEnabled) continue;
                Vector3 offset = s.transform.position - from;
                float along = Vector3.Dot(dir, offset);
                if (along <= 0f) continue;
                // Nearer and better aligned wins.
                float score = along / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }

        /// <summary>
        /// Unity checks the navigation mode first, giving the explicit target or null when that
        /// axis is off. This stub has no navigation and always searches.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() { return FindSelectable(transform.rotation * Vector3.left); }
        public virtual Selectable FindSelectableOnRight() { return FindSelectable(transform.rotation * Vector3.right); }
        public virtual Selectable FindSelectableOnUp() { return FindSelectable(transform.rotation * Vector3.up); }
        public virtual Selectable FindSelectableOnDown() { return FindSelectable(transform.rotation * Vector3.down); }

        /// <summary>
        /// Unity also tints or swaps targetGraphic for the new state on these events, but here only
        /// the flags change.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) Select();
            m_PointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_PointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            m_PointerInside = true;
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            m_PointerInside = false;
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            m_HasSelection = true;
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            m_HasSelection = false;
        }

        protected override void OnDisable()
        {
            m_PointerInside = false;
            m_PointerDown = false;
            m_HasSelection = false;
            base.OnDisable();
        }
    }
}
