using System.Collections;
using System.Collections.Generic;
using LANNOLIX.Collections;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

namespace LANNOLIX.Localization
{
    public class LoadLanguageOptions
    {
        public string resourcesPath;
    }

    public class LoadFontsOptions
    {
        public string resourcesPath;
        public FontDict fontBundleNamesForFontIDs;
    }

    public class LocalizationSettings
    {
        public string CurrentLanguage { get; private set; } = "en";

        public void ChangeLanguage(string languageCode)
        {
            CurrentLanguage = languageCode;
        }
    }

    /// <summary>
    /// Language to the fonts it needs.
    /// </summary>
    public class FontMap : ScriptableObject
    {
        public Dictionary<string, FontDict> fontTable = new Dictionary<string, FontDict>();
    }

    /// <summary>
    /// Holds the current language and the texts loaded for it.
    /// </summary>
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        public LocalizationSettings localizationSettings = new LocalizationSettings();

        /// <summary>
        /// Null unless a font map asset is assigned.
        /// </summary>
        public FontMap fontMap;

        private Dictionary<string, string> strings = new Dictionary<string, string>();
        private Dictionary<string, TMP_FontAsset> fonts = new Dictionary<string, TMP_FontAsset>();

        public string GetCurrentLanguage()
        {
            return localizationSettings.CurrentLanguage;
        }

        /// <summary>
        /// The language whose assets serve the given category; every category follows the current
        /// language.
        /// </summary>
        public string GetSubstitutionLanguage(string category)
        {
            return GetCurrentLanguage();
        }

        /// <summary>
        /// The text for the id in the loaded language, or the id itself where there is none.
        /// </summary>
        public string GetString(string id)
        {
            return strings.TryGetValue(id, out string text) ? text : id;
        }

        /// <summary>
        /// Reads Resources/&lt;resourcesPath&gt;&lt;language&gt;, a JSON object of id to text, and loads
        /// each font bundle named for a font id.
        /// </summary>
        public IEnumerator LoadLanguage(LoadLanguageOptions languageOptions, LoadFontsOptions fontsOptions)
        {
            string language = GetCurrentLanguage();
            TextAsset languageFile = Resources.Load<TextAsset>(languageOptions.resourcesPath + language);
            if (languageFile == null)
            {
                Debug.LogError($"No language file for '{language}' under '{languageOptions.resourcesPath}'.");
            }
            else
            {
                strings = JsonConvert.DeserializeObject<Dictionary<string, string>>(languageFile.text);
            }

            fonts.Clear();
            foreach (KeyValuePair<string, string> font in fontsOptions.fontBundleNamesForFontIDs)
            {
                TMP_FontAsset fontAsset = Resources.Load<TMP_FontAsset>(fontsOptions.resourcesPath + font.Value);
                if (fontAsset == null)
                {
                    Debug.LogError($"Font bundle '{font.Value}' for font '{font.Key}' not found.");
                    continue;
                }
                fonts[font.Key] = fontAsset;
            }

            yield break;
        }
    }
}
