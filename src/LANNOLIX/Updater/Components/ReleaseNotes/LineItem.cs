/*
 * Displays one release-note line, using a TMP_Text on the same object if none is assigned; SetText
 * ignores a missing one.
 */
using TMPro;
using UnityEngine;

namespace LANNOLIX.Updater.Components.ReleaseNotes
{
	public class LineItem : MonoBehaviour
	{
		[SerializeField]
		private TMP_Text lineItemText;

		private void Awake()
		{
			if (lineItemText == null)
			{
				lineItemText = GetComponent<TMP_Text>();
			}
		}

		public void SetText(string text)
		{
			if (lineItemText)
			{
				lineItemText.text = text;
			}
		}
	}
}
