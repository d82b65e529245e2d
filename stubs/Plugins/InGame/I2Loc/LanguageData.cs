// Stand-in for I2 Localization's LanguageData: one language of a LanguageSource (name, code, enabled).
using System;

namespace I2.Loc
{
    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
        public bool Enabled = true;

        public bool IsEnabled()
        {
            return Enabled;
        }
    }
}
