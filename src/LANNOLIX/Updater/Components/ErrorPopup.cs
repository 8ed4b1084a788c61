/*
 * Popup whose title and message are set through LocText.SetTextDirect and which is shown or hidden
 * by activating or deactivating its own GameObject.
 */
using UnityEngine;
using LANNOLIX.Localization;

namespace LANNOLIX.Updater.Components
{
    public class ErrorPopup : MonoBehaviour
    {
        [SerializeField]
        private LocText title;

        [SerializeField]
        private LocText message;

        public void SetTitle(string title)
        {
            this.title.SetTextDirect(title);
        }

        public void SetMessage(string message)
        {
            this.message.SetTextDirect(message);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
