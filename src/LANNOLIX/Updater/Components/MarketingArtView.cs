/*
 * Displays one texture at a time from a list in a RawImage and fades its CanvasGroup in each time
 * it is shown. The object hides itself in Awake. ShowArt activates it, picks the first texture on
 * first use and starts the fade, while AdvanceMarketingArt steps to the next texture and wraps
 * around. AddMarketingArt can append textures at runtime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater.Components
{
    public class MarketingArtView : MonoBehaviour
    {
        [SerializeField]
        private RawImage rawImage;

        [SerializeField]
        private CanvasGroup canvas;

        [SerializeField]
        private List<Texture> textures;
        /// <summary>
        /// -1 means no texture has been chosen yet.
        /// </summary>
        private int currentArtIdx = -1;

        public bool IsShowingArt { get { return gameObject.activeSelf; } }


        private void Awake()
        {
            gameObject.SetActive(false);
        }

        public void AddMarketingArt(Texture texture)
        {
            textures.Add(texture);
        }

        public void ShowArt()
        {
            // Activation comes first because a coroutine cannot be started on an inactive
            // GameObject.
            gameObject.SetActive(true);

            if (currentArtIdx == -1)
            {
                AdvanceMarketingArt();
            }

            StartCoroutine(CanvasFadeIn());
        }

        public int AdvanceMarketingArt()
        {
            if (textures.Count == 0)
            {
                return -1;
            }

            // With three textures the index goes 0, 1, 2, 0; with a single texture it stays 0 and
            // the texture is not reassigned.
            int newIdx = currentArtIdx + 1;
            if (newIdx >= textures.Count)
            {
                newIdx = 0;
            }
            if (newIdx != currentArtIdx)
            {
                currentArtIdx = newIdx;
                rawImage.texture = textures[currentArtIdx];
            }
            return currentArtIdx;
        }

        private IEnumerator CanvasFadeIn()
        {
            float duration = 0.5f;

            for (float f = 0.0f; f < duration; f += Time.smoothDeltaTime)
            {
                canvas.alpha = Mathf.Lerp(0.0f, 1f, f / duration);
                yield return null;
            }

            canvas.alpha = 1.0f;
        }
    }
}
