/*
 * Builds one titled section of release notes: each AddLineItem clones the line prefab under this
 * object and tracks it, and Clear destroys every tracked clone still alive and empties the list.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater.Components.ReleaseNotes
{
	public class NotesSection : MonoBehaviour
	{
		[SerializeField]
		private TMP_Text headerText;

		[SerializeField]
		private LineItem lineItemPrefab;

		List<LineItem> lineItems = new List<LineItem>();

		public void SetHeaderText(string text)
		{
			headerText.text = text;
		}

		public void AddLineItem(string lineItemText)
		{
			var lineItem = Instantiate(lineItemPrefab, transform);
			lineItem.SetText(lineItemText);
			lineItems.Add(lineItem);
		}

		public void Clear()
		{
			if (lineItems != null)
			{
				foreach (var lineItem in lineItems)
				{
					if (lineItem)
					{
						Destroy(lineItem.gameObject);
					}

				}
				lineItems.Clear();
			}
		}
	}
}
