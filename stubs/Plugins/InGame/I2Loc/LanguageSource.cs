// Stand-in for I2 Localization's LanguageSource: a component holding the languages and the
// term -> translations table. In place of the serialized prefab, a source with no data fills itself,
// the first time it is asked for a language or a term, from the JSON text asset named after its
// GameObject, found through ResourceManager (for the game's "LanguageSourceMain" prefab in the
// "languagesource" bundle: src/Bundles/languagesource/LanguageSourceMain.json). The JSON form:
//   { "languages": [ { "name": "English", "code": "en" }, ... ],
//     "terms": { "TERM": [ "translation in languages[0]", "in languages[1]", ... ], ... } }
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
    public class LanguageSource : MonoBehaviour
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        [NonSerialized]
        public Dictionary<string, TermData> mDictionary = new Dictionary<string, TermData>(StringComparer.Ordinal);

        [NonSerialized]
        bool mDataChecked;

        // A source in a scene registers itself (a prefab asset is registered by whoever loads it).
        void Awake()
        {
            LocalizationManager.AddSource(this);
        }

        void EnsureData()
        {
            if (mDataChecked)
                return;
            mDataChecked = true;
            if (mTerms.Count == 0 && mLanguages.Count == 0)
            {
                TextAsset data = ResourceManager.pInstance.GetAsset<TextAsset>(name);
                if (data != null && !string.IsNullOrEmpty(data.text))
                    Import_JSON(data.text);
            }
            UpdateDictionary();
        }

        // Replaces the languages and terms with those of the JSON text (form above).
        public void Import_JSON(string json)
        {
            mDataChecked = true;
            JObject root = JObject.Parse(json);
            mLanguages.Clear();
            mTerms.Clear();
            JArray languages = root["languages"] as JArray;
            if (languages != null)
            {
                foreach (JToken language in languages)
                    mLanguages.Add(new LanguageData { Name = (string)language["name"], Code = (string)language["code"] ?? string.Empty });
            }
            JObject terms = root["terms"] as JObject;
            if (terms != null)
            {
                foreach (JProperty term in terms.Properties())
                {
                    TermData data = new TermData { Term = term.Name, Languages = new string[mLanguages.Count] };
                    JArray values = term.Value as JArray;
                    for (int i = 0; values != null && i < values.Count && i < data.Languages.Length; i++)
                        data.Languages[i] = (string)values[i];
                    mTerms.Add(data);
                }
            }
            UpdateDictionary();
        }

        public void UpdateDictionary()
        {
            mDictionary.Clear();
            foreach (TermData term in mTerms)
                if (!string.IsNullOrEmpty(term.Term))
                    mDictionary[term.Term] = term;
        }

        public TermData GetTermData(string term)
        {
            if (string.IsNullOrEmpty(term))
                return null;
            EnsureData();
            TermData data;
            return mDictionary.TryGetValue(term, out data) ? data : null;
        }

        public List<string> GetLanguages(bool skipDisabled = true)
        {
            EnsureData();
            List<string> languages = new List<string>();
            foreach (LanguageData language in mLanguages)
                if (!skipDisabled || language.IsEnabled())
                    languages.Add(language.Name);
            return languages;
        }

        // Index of the language by name (case ignored); with AllowDiscartingRegion, "English (Canada)"
        // and "English" match each other when no exact name does.
        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
        {
            if (string.IsNullOrEmpty(language))
                return -1;
            EnsureData();
            for (int i = 0; i < mLanguages.Count; i++)
                if ((!SkipDisabled || mLanguages[i].IsEnabled()) && string.Equals(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase))
                    return i;
            if (AllowDiscartingRegion)
            {
                string bare = WithoutRegion(language);
                for (int i = 0; i < mLanguages.Count; i++)
                    if ((!SkipDisabled || mLanguages[i].IsEnabled()) && string.Equals(WithoutRegion(mLanguages[i].Name), bare, StringComparison.OrdinalIgnoreCase))
                        return i;
            }
            return -1;
        }

        public int GetLanguageIndexFromCode(string code)
        {
            if (string.IsNullOrEmpty(code))
                return -1;
            EnsureData();
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Code, code, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        static string WithoutRegion(string language)
        {
            int paren = language.IndexOf('(');
            return (paren > 0 ? language.Substring(0, paren) : language).Trim();
        }

        // True when the term has a non-empty translation in the language, or else in the source's
        // first language (as I2 does for a source set to fall back on a missing translation).
        public bool TryGetTranslation(string term, out string Translation, string language)
        {
            Translation = null;
            TermData data = GetTermData(term);
            int index = GetLanguageIndex(language, true, false);
            if (data == null || index < 0)
                return false;
            Translation = data.GetTranslation(index);
            if (string.IsNullOrEmpty(Translation))
                Translation = data.GetTranslation(0);
            if (string.IsNullOrEmpty(Translation))
            {
                Translation = null;
                return false;
            }
            return true;
        }
    }
}
