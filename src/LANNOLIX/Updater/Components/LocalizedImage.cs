/*
 * At Start, replaces the sibling Image's sprite with the Resources asset listed for the current
 * LocalizationManager language, and leaves the sprite as it is when no entry matches or the path
 * is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LANNOLIX.Localization;

namespace LANNOLIX.Updater.Components
{
    [RequireComponent(typeof(Image))]
    public class LocalizedImage : MonoBehaviour
    {
        [System.Serializable]
        public class LocalizedSprite
        {
            public string languageKey;
            public string assetPath;
        }

        [SerializeField]
        private List<LocalizedSprite> localizedSprites;

        private void Start()
        {
            Image image = GetComponent<Image>();
            string currentLocale = LocalizationManager.Instance.GetCurrentLanguage();
            // Keys are compared with exact, case-sensitive equality, and the first matching entry
            // wins if a language is listed twice; FindIndex gives -1 when nothing matches.
            int idx = localizedSprites.FindIndex(entry => entry.languageKey == currentLocale);
            if (idx >= 0 && idx < localizedSprites.Count && !string.IsNullOrEmpty(localizedSprites[idx].assetPath))
            {
                Debug.Log($"Setting image for language: {currentLocale} via resource: '{localizedSprites[idx].assetPath}'");
                // Resources.Load returns null for a path it cannot find, which clears the sprite.
                image.sprite = Resources.Load<Sprite>(localizedSprites[idx].assetPath);
            }
            else
            {
                Debug.Log($"No localized sprite for language: {currentLocale}");
            }
        }
    }
}
