// Stand-in for Unity's ScrollRect (UnityEngine.UI): holds content, viewport (blank parts stand in
// for the prefab's), the scroll directions, the normalized scroll position and the velocity; setting
// the position to a new value fires onValueChanged. Nothing scrolls by itself.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        private Vector2 m_Velocity;

        public RectTransform content
        {
            get
            {
                if (m_Content == null) m_Content = UIParts.Make<RectTransform>(Viewport(), "Content");
                return m_Content;
            }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            get { return Viewport(); }
            set { m_Viewport = value; }
        }

        private RectTransform Viewport()
        {
            // Unity returns null for an unassigned viewport or content and then uses the scroll
            // rect's own rect as the view, but this stub makes child parts instead.
            if (m_Viewport == null) m_Viewport = UIParts.Make<RectTransform>(this, "Viewport");
            return m_Viewport;
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public bool inertia
        {
            get { return m_Inertia; }
            set { m_Inertia = value; }
        }

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
            set { m_HorizontalScrollbar = value; }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set { m_VerticalScrollbar = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { SetNormalizedPosition(value); }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(new Vector2(value, m_NormalizedPosition.y)); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(new Vector2(m_NormalizedPosition.x, value)); }
        }

        /// <summary>
        /// In Unity this setter moves the content to the position and onValueChanged fires from the
        /// next LateUpdate. Here the value is only stored and fired at once, and the content never
        /// moves.
        /// </summary>
        private void SetNormalizedPosition(Vector2 value)
        {
            if (value == m_NormalizedPosition) return;
            m_NormalizedPosition = value;
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.SetValueWithoutNotify(value.x);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.SetValueWithoutNotify(value.y);
            m_OnValueChanged.Invoke(value);
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_Viewport == null) Viewport();
            if (m_Content == null) m_Content = UIParts.Make<RectTransform>(m_Viewport, "Content");
        }
    }
}
