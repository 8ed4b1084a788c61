using TMPro;
using UnityEngine;

namespace LANNOLIX.Localization
{
    /// <summary>
    /// Writes localized text to the TMP_Text on its GameObject.
    /// </summary>
    public class LocText : MonoBehaviour
    {
        private TMP_Text textComponent;

        /// <summary>
        /// Looked up when first needed, since other components write to it from their own Awake.
        /// </summary>
        private TMP_Text TextComponent
        {
            get
            {
                if (textComponent == null)
                {
                    textComponent = GetComponent<TMP_Text>();
                }
                return textComponent;
            }
        }

        public void SetTextDirect(string text)
        {
            TextComponent.text = text;
        }

        public void SetTextByID(string id)
        {
            SetTextDirect(LocalizationManager.Instance.GetString(id));
        }

        public void SetTextByIDFormat(string id, params object[] args)
        {
            SetTextDirect(string.Format(LocalizationManager.Instance.GetString(id), args));
        }
    }
}
