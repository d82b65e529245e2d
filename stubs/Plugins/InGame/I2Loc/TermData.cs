// Stand-in for I2 Localization's TermData: a term and its translations, one per language of the source.
using System;

namespace I2.Loc
{
    [Serializable]
    public class TermData
    {
        public string Term;
        public string Description;
        public string[] Languages = new string[0];

        public string GetTranslation(int languageIndex)
        {
            if (Languages == null || languageIndex < 0 || languageIndex >= Languages.Length)
                return null;
            return Languages[languageIndex];
        }
    }
}
