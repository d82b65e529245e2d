// Stand-in for I2 Localization's TermsPopupAttribute: marks a string field as holding a term (an editor hint only).
using UnityEngine;

namespace I2.Loc
{
    public class TermsPopupAttribute : PropertyAttribute
    {
        public string Filter;

        public TermsPopupAttribute(string filter = null)
        {
            Filter = filter;
        }
    }
}
