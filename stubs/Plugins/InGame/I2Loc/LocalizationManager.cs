// Stand-in for I2 Localization's LocalizationManager: the registered language sources, the current
// language (kept in PlayerPrefs under "I2 Language"), term lookup in the sources, global parameters
// ({[NAME]} tags) and re-localizing every Localize component when the language changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        const string LanguagePrefKey = "I2 Language";

        static string mCurrentLanguage = string.Empty;
        static string mCurrentLanguageCode = string.Empty;

        public static List<LanguageSource> Sources = new List<LanguageSource>();
        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        // Set by the game once the language source from the asset bundle is registered.
        public static bool postIntroSourceLoaded;

        public static event Action OnLocalizeEvent;

        static LocalizationManager()
        {
            PlayerLoop.OnReset += Reset;
        }

        static void Reset()
        {
            Sources.Clear();
            ParamManagers.Clear();
            mCurrentLanguage = string.Empty;
            mCurrentLanguageCode = string.Empty;
            postIntroSourceLoaded = false;
            OnLocalizeEvent = null;
        }

        public static string CurrentLanguage
        {
            get
            {
                if (string.IsNullOrEmpty(mCurrentLanguage))
                    SelectStartupLanguage();
                return mCurrentLanguage;
            }
            set
            {
                // A language that no source holds is ignored.
                string supported = GetSupportedLanguage(value);
                if (!string.IsNullOrEmpty(supported) && supported != mCurrentLanguage)
                    SetLanguageAndCode(supported, GetLanguageCode(supported));
            }
        }

        public static string CurrentLanguageCode
        {
            get
            {
                if (string.IsNullOrEmpty(mCurrentLanguage))
                    SelectStartupLanguage();
                return mCurrentLanguageCode;
            }
            set
            {
                string language = GetLanguageFromCode(value);
                if (!string.IsNullOrEmpty(language) && language != mCurrentLanguage)
                    SetLanguageAndCode(language, value);
            }
        }

        // Arabic, Hebrew, Persian, Urdu and the like are written right to left.
        public static bool IsRight2Left
        {
            get
            {
                string code = CurrentLanguageCode ?? string.Empty;
                int dash = code.IndexOf('-');
                if (dash > 0) code = code.Substring(0, dash);
                switch (code.ToLowerInvariant())
                {
                    case "ar": case "he": case "fa": case "ur": case "ps": case "yi": case "dv":
                        return true;
                    default:
                        return false;
                }
            }
        }

        static void SetLanguageAndCode(string language, string code)
        {
            mCurrentLanguage = language;
            mCurrentLanguageCode = code ?? string.Empty;
            PlayerPrefs.SetString(LanguagePrefKey, language);
            LocalizeAll(true);
        }

        // The saved choice if a source still holds it, else the device's language if one does, otherwise the
        // first language of the sources.
        static void SelectStartupLanguage()
        {
            string saved = PlayerPrefs.GetString(LanguagePrefKey, string.Empty);
            string language = GetSupportedLanguage(string.IsNullOrEmpty(saved) ? Application.systemLanguage.ToString() : saved);
            if (string.IsNullOrEmpty(language))
            {
                List<string> all = GetAllLanguages(true);
                if (all.Count > 0) language = all[0];
            }
            if (!string.IsNullOrEmpty(language))
            {
                mCurrentLanguage = language;
                mCurrentLanguageCode = GetLanguageCode(language) ?? string.Empty;
            }
        }

        public static void AddSource(LanguageSource source)
        {
            if ((object)source == null || Sources.Contains(source))
                return;
            Sources.Add(source);
        }

        public static void RemoveSource(LanguageSource source)
        {
            Sources.Remove(source);
        }

        // Registers the sources present in the loaded scenes and makes sure a language is selected.
        public static void UpdateSources()
        {
            // Only objects in the loaded scenes are found, whereas I2 also registers its global
            // sources from Resources here, so a source kept only there is never used by this stub.
            foreach (LanguageSource source in UnityEngine.Object.FindObjectsOfType<LanguageSource>())
                AddSource(source);
            if (string.IsNullOrEmpty(GetSupportedLanguage(mCurrentLanguage)))
            {
                mCurrentLanguage = string.Empty;
                SelectStartupLanguage();
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            List<string> languages = new List<string>();
            foreach (LanguageSource source in Sources)
                foreach (string language in source.GetLanguages(SkipDisabled))
                    if (!languages.Contains(language))
                        languages.Add(language);
            return languages;
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            if (Initialize && Sources.Count == 0)
                UpdateSources();
            foreach (LanguageSource source in Sources)
                if (source.GetLanguageIndex(Language, AllowDiscartingRegion, SkipDisabled) >= 0)
                    return true;
            return false;
        }

        // The name a source uses for the given language (exact, or the same language with another region).
        public static string GetSupportedLanguage(string Language)
        {
            if (string.IsNullOrEmpty(Language))
                return null;
            foreach (LanguageSource source in Sources)
            {
                int index = source.GetLanguageIndex(Language, false, true);
                if (index >= 0) return source.mLanguages[index].Name;
            }
            foreach (LanguageSource source in Sources)
            {
                int index = source.GetLanguageIndex(Language, true, true);
                if (index >= 0) return source.mLanguages[index].Name;
            }
            return null;
        }

        public static string GetLanguageCode(string Language)
        {
            foreach (LanguageSource source in Sources)
            {
                int index = source.GetLanguageIndex(Language, true, false);
                if (index >= 0) return source.mLanguages[index].Code;
            }
            return string.Empty;
        }

        public static string GetLanguageFromCode(string Code)
        {
            foreach (LanguageSource source in Sources)
            {
                int index = source.GetLanguageIndexFromCode(Code);
                if (index >= 0) return source.mLanguages[index].Name;
            }
            return null;
        }

        // The translation of Term in the current language, or null when no source has it.
        public static string GetTermTranslation(string Term)
        {
            return GetTermTranslation(Term, IsRight2Left, 0, true);
        }

        public static string GetTermTranslation(string Term, bool FixForRTL, int maxLineLengthForRTL, bool ignoreRTLnumbers)
        {
            string translation;
            TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers);
            return translation;
        }

        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
        {
            return GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers);
        }

        // Right-to-left text is given as stored: no glyph shaping is done here.
        public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, string overrideLanguage = null)
        {
            Translation = null;
            if (string.IsNullOrEmpty(Term))
                return false;
            // I2 registers its sources on first use, but nothing here loads them: with none added,
            // CurrentLanguage stays empty, the loop finds nothing and every term gives null and
            // false.
            string language = string.IsNullOrEmpty(overrideLanguage) ? CurrentLanguage : overrideLanguage;
            foreach (LanguageSource source in Sources)
            {
                if (source.TryGetTranslation(Term, out Translation, language))
                {
                    if (applyParameters)
                        ApplyLocalizationParams(ref Translation);
                    return true;
                }
            }
            Translation = null;
            return false;
        }

        // Replaces each {[NAME]} with the value the first parameter manager gives for NAME.
        public static void ApplyLocalizationParams(ref string translation)
        {
            if (string.IsNullOrEmpty(translation))
                return;
            int start = 0;
            while (true)
            {
                int open = translation.IndexOf("{[", start, StringComparison.Ordinal);
                if (open < 0) break;
                int close = translation.IndexOf("]}", open + 2, StringComparison.Ordinal);
                if (close < 0) break;
                string name = translation.Substring(open + 2, close - open - 2);
                string value = GetLocalizationParam(name);
                if (value == null)
                {
                    start = close + 2;
                    continue;
                }
                translation = translation.Substring(0, open) + value + translation.Substring(close + 2);
                start = open + value.Length;
            }
        }

        public static string GetLocalizationParam(string ParamName)
        {
            foreach (ILocalizationParamsManager manager in ParamManagers)
            {
                string value = manager.GetParameterValue(ParamName);
                if (value != null)
                    return value;
            }
            return null;
        }

        // Localizes every Localize component again and raises OnLocalizeEvent.
        public static void LocalizeAll(bool Force = false)
        {
            // FindObjectsOfType returns only active objects, so an inactive Localize is not
            // refreshed here, whereas I2 walks Resources.FindObjectsOfTypeAll, which includes
            // inactive ones.
            foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
                localize.OnLocalize(Force);
            if (OnLocalizeEvent != null)
                OnLocalizeEvent();
        }
    }
}
