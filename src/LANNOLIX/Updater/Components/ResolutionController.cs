/*
 * Sets the window to the serialized size and mode once at Start, 713 by 525 windowed unless
 * changed in the inspector.
 */
using UnityEngine;

namespace LANNOLIX.Updater.Components
{
	public class ResolutionController : MonoBehaviour
	{
		[SerializeField]
		int screenWidth = 713;
		[SerializeField]
		int screenHeight = 525;
		[SerializeField]
		FullScreenMode fullScreenMode = FullScreenMode.Windowed;

		private void Start()
		{
			Screen.SetResolution(screenWidth, screenHeight, fullScreenMode);
		}
	}
}
