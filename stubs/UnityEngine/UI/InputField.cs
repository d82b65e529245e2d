// Stand-in for Unity's InputField (UnityEngine.UI): text is held; setting it passes each character
// through onValidateInput (dropping '\0'), applies characterLimit and fires onValueChanged when the
// text changes, and shows it on textComponent. ActivateInputField focuses it (also on a click);
// DeactivateInputField (also on deselect) ends the edit and fires onEndEdit. No keyboard is shown.
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class EndEditEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private EndEditEvent m_OnEndEdit = new EndEditEvent();
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = "";
        private Graphic m_Placeholder;
        private OnValidateInput m_OnValidateInput;
        private bool m_Focused;

        public string text
        {
            get { return m_Text; }
            set { SetText(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        public bool isFocused
        {
            get { return m_Focused; }
        }

        public Text textComponent
        {
            get
            {
                // Unity returns null when no Text is assigned, but this stub makes a child Text
                // part instead.
                if (m_TextComponent == null) m_TextComponent = UIParts.Make<Text>(this, "Text");
                return m_TextComponent;
            }
            set { m_TextComponent = value; UpdateLabel(); }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            // In Unity, setting a type other than Standard, Autocorrected or Custom also forces
            // single-line editing and a matching character validation, but this setter only stores
            // it.
            set { m_ContentType = value; }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set { m_LineType = value; }
        }

        public bool multiLine
        {
            get { return m_LineType != LineType.SingleLine; }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = Math.Max(0, value); }
        }

        public bool readOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public EndEditEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public SubmitEvent onSubmit
        {
            get { return m_OnSubmit; }
            set { m_OnSubmit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public OnValidateInput onValidateInput
        {
            get { return m_OnValidateInput; }
            set { m_OnValidateInput = value; }
        }

        private void SetText(string value, bool sendCallback)
        {
            if (value == null) value = "";
            StringBuilder result = new StringBuilder();
            foreach (char c in value)
            {
                if (m_CharacterLimit > 0 && result.Length >= m_CharacterLimit) break;
                if (c == '\0') continue;
                if (m_LineType == LineType.SingleLine && (c == '\n' || c == '\r')) continue;
                // Here contentType adds no character validation, unlike Unity: only
                // onValidateInput filters, so letters reach an IntegerNumber field.
                char added = m_OnValidateInput != null ? m_OnValidateInput(result.ToString(), result.Length, c) : c;
                if (added != '\0') result.Append(added);
            }
            string newText = result.ToString();
            if (newText == m_Text) return;
            m_Text = newText;
            UpdateLabel();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        private void UpdateLabel()
        {
            if (m_TextComponent == null) return;
            bool hidden = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin;
            m_TextComponent.text = hidden ? new string('*', m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            // Focus is set at once here, but Unity applies it on its next update, so there
            // isFocused stays false until then.
            m_Focused = true;
        }

        public void DeactivateInputField()
        {
            if (!m_Focused) return;
            m_Focused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!m_Focused) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TextComponent == null) m_TextComponent = UIParts.Make<Text>(this, "Text");
        }

        protected override void OnDisable()
        {
            m_Focused = false;
            base.OnDisable();
        }
    }
}
