/*
 * Writes the display version from GameVersionInfo into a TMP_Text once at Start. It uses the
 * serialized reference or, when none is assigned, the TMP_Text on the same GameObject.
 */
using UnityEngine;
using LANNOLIX.Build;
using TMPro;

namespace LANNOLIX.Updater.Components
{
    /// <summary>A little script to set the app version visually using TextMeshPro / TMP_Text compatible components.</summary>
    public class AppVersionText : MonoBehaviour
    {
        [Tooltip("Optional: GetComponent will be called on the assigned GameObject if not specified.")]
        [SerializeField]
        private TMP_Text versionText;

        private void Start()
        {
            if (!versionText)
            {
                versionText = GetComponent<TMP_Text>();
            }

            SetText(GameVersionInfo.instance.appDisplayVersion);
        }

        /// <summary>
        /// Returns false and changes nothing when no TMP_Text was assigned or found; Start ignores
        /// the return value.
        /// </summary>
        private bool SetText(string text)
        {
            if (versionText)
            {
                versionText.text = text;

                return true;
            }

            return false;
        }
    }
}
