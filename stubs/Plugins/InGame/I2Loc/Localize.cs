// Stand-in for I2 Localization's Localize component: holds a term and sets the text of its
// GameObject's label (a UI Text, or any component with a string "text" property such as a
// TextMeshPro label) to the term's translation in the current language, when enabled and whenever
// the language changes. During the callback (LocalizeCallBack) the translation sits in the static
// MainTranslation, where the callback may change it.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public enum TermModification { DontModify, ToUpper, ToLower, ToUpperFirst, ToTitle }

        public static string MainTranslation;

        public string mTerm = string.Empty;
        public TermModification PrimaryTermModifier = TermModification.DontModify;
        public EventCallback LocalizeCallBack = new EventCallback();

        [NonSerialized]
        public string FinalTerm;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        void OnEnable()
        {
            OnLocalize(false);
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize(true);
        }

        public void OnLocalize(bool Force = false)
        {
            if (!isActiveAndEnabled)
                return;

            // With no term set, the label's own text is taken as the term.
            FinalTerm = string.IsNullOrEmpty(mTerm) ? GetLabelText() : mTerm;
            if (string.IsNullOrEmpty(FinalTerm))
                return;

            string translation = LocalizationManager.GetTermTranslation(FinalTerm);
            translation = ApplyModifier(translation, PrimaryTermModifier);

            MainTranslation = translation;
            if (LocalizeCallBack != null)
                LocalizeCallBack.Execute(this);
            translation = MainTranslation;

            // A term missing from every source leaves the label as it is.
            if (translation == null)
                return;
            LocalizationManager.ApplyLocalizationParams(ref translation);
            SetLabelText(translation);
        }

        static string ApplyModifier(string text, TermModification modifier)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            switch (modifier)
            {
                case TermModification.ToUpper: return text.ToUpperInvariant();
                case TermModification.ToLower: return text.ToLowerInvariant();
                case TermModification.ToUpperFirst: return char.ToUpperInvariant(text[0]) + text.Substring(1);
                case TermModification.ToTitle: return System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
                default: return text;
            }
        }

        string GetLabelText()
        {
            Text uiText = GetComponent<Text>();
            if (uiText != null)
                return uiText.text;
            PropertyInfo property;
            Component label = FindTextProperty(out property);
            return label != null ? (string)property.GetValue(label) : null;
        }

        void SetLabelText(string text)
        {
            Text uiText = GetComponent<Text>();
            if (uiText != null)
            {
                uiText.text = text;
                return;
            }
            PropertyInfo property;
            Component label = FindTextProperty(out property);
            if (label != null)
                property.SetValue(label, text);
        }

        Component FindTextProperty(out PropertyInfo property)
        {
            foreach (Component component in GetComponents<Component>())
            {
                if (component == null || component == this)
                    continue;
                property = component.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.PropertyType == typeof(string) && property.CanRead && property.CanWrite)
                    return component;
            }
            property = null;
            return null;
        }
    }
}
