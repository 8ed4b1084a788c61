/*
 * Fills and animates the release-notes panel. Initialize runs once, building a NotesSection per
 * note group and an optional support line under the content, then enabling the button that Awake
 * left disabled. Each button click starts AnimateNotesPanel unless one is already running; it
 * slides the left cover, fades the right cover and swaps the back and forward icons and label,
 * then flips isReleasePanelOpen at its end. AnimateNotesCanvas fades the notes canvas toward a
 * target chosen from isReleasePanelOpen, which still holds the pre-toggle value when the fade
 * starts, so opening fades in and closing fades out.
 */
using System.Collections;
using LANNOLIX.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater.Components.ReleaseNotes
{
	public class ReleaseNotesView : MonoBehaviour
	{
		[SerializeField]
		private Button releaseNotesButton;
		[SerializeField]
		private TMP_Text versionText;
		[SerializeField]
		private TMP_Text dateText;
		[SerializeField]
		private Transform contentTransform;
		[SerializeField]
		private NotesSection notesSectionPrefab;
		[SerializeField]
		private LineItem supportInfoPrefab;

		[Header("Release Notes Button")]
		[SerializeField]
		private Image backIcon;
		[SerializeField]
		private Image forwardIcon;
		[SerializeField]
		private RectTransform textRectTransform;
		/// <summary>
		/// Cached in Awake so the animation loop moves the icons without fetching components every
		/// frame.
		/// </summary>
		private RectTransform backIconRT;
		private RectTransform forwardIconRT;

		[Header("Release Notes Menu")]
		[SerializeField]
		private RectTransform leftCoverRectTransform;
		[SerializeField]
		private RectTransform contentRectTransform;
		[SerializeField]
		private CanvasGroup notesCanvas;
		[SerializeField]
		private Image rightCoverImage;
		/// <summary>
		/// Flipped only when a panel animation finishes; ReleaseButtonClicked passes it as
		/// isClosing, so true means the next click closes the panel.
		/// </summary>
		private bool isReleasePanelOpen;
		/// <summary>
		/// Non-null while a panel animation runs; ReleaseButtonClicked ignores clicks until
		/// AnimateNotesPanel clears it at its end.
		/// </summary>
		private Coroutine notesPanelAnimationCoroutine = null;
		/// <summary>
		/// Kept so a new panel animation can stop a canvas fade that is still running.
		/// </summary>
		private Coroutine notesCanvasAnimationCoroutine = null;

		/// <summary>
		/// Horizontal shifts for the icons and label: opening puts the back icon at 16 and the
		/// forward icon at 0, closing puts them at 0 and -16, and the label at 6.5 or -6.5.
		/// </summary>
		private float releaseIconPosOffset = 16.0f;
		private float releaseTextPosOffset = 6.5f;

		[Header("Designer Variables")]
		[SerializeField, Min(0.0f)]
		private float notesMenuDuration = 0.5f;
		[SerializeField]
		private AnimationCurve openNotesCurve;
		[SerializeField, Min(0.0f)]
		private float notesCanvasFadeInDuration = 0.2f;
		[SerializeField, Min(0.0f)]
		private float notesCanvasFadeOutDuration = 0.05f;

		public bool IsInitialized { get; private set; }

		private void Awake()
		{
			// Keeps the button disabled until Initialize has supplied notes.
			releaseNotesButton.interactable = IsInitialized;

			backIconRT = backIcon.GetComponent<RectTransform>();
			forwardIconRT = forwardIcon.GetComponent<RectTransform>();
			// The forward icon stays hidden until Initialize shows it; the notes canvas starts
			// invisible and lets clicks pass through.
			forwardIcon.SetAlpha(0.0f);

			notesCanvas.alpha = 0.0f;
			notesCanvas.blocksRaycasts = false;
		}

		public void Initialize(LANNOLIX.Updater.ReleaseNotes releaseNotes)
		{
			// Only the first successful call builds content, so sections are never added twice; a
			// null argument returns without marking the view initialized.
			if (IsInitialized)
			{
				Debug.LogError("Unable to Initialize ReleaseNotesView - Already initialized!");
				return;
			}

			if (releaseNotes == null)
			{
				Debug.LogError("Unable to Initialize ReleaseNotesView - Release notes are not valid.");
				return;
			}

			versionText.text = releaseNotes.Version;
			dateText.text = releaseNotes.Date;

			if (releaseNotes.Notes != null)
			{
				foreach (var releaseNote in releaseNotes.Notes)
				{
					var notesSection = Instantiate(notesSectionPrefab, contentTransform);
					if (notesSection == null)
					{
						Debug.LogError("Failed to instantiate notes section. Aborting.");
						// Stops adding further sections, but the support line is still added and
						// the view is still marked initialized.
						break;
					}
					notesSection.SetHeaderText(releaseNote.Header);

					foreach (var lineItemText in releaseNote.LineItems)
					{
						notesSection.AddLineItem(lineItemText);
					}
				}
			}

			if (!string.IsNullOrEmpty(releaseNotes.SupportInfo))
			{
				// The support line is added after every section so it ends the content; it is
				// skipped when its prefab is unassigned.
				var supportInfo = supportInfoPrefab != null ? Instantiate(supportInfoPrefab, contentTransform) : null;
				if (supportInfo != null)
				{
					supportInfo.SetText(releaseNotes.SupportInfo);
				}
			}

			releaseNotesButton.interactable = true;
			IsInitialized = true;
			forwardIcon.SetAlpha(1.0f);
		}

		public void ReleaseButtonClicked()
		{
			// Clicks during a running animation are dropped, so the open state cannot toggle
			// mid-transition.
			if (notesPanelAnimationCoroutine != null)
				return;

			// An open panel is closed and a closed one is opened.
			notesPanelAnimationCoroutine = StartCoroutine(AnimateNotesPanel(isReleasePanelOpen));
		}

		/// <summary>
		/// Captures the current values as start points so the motion begins from whatever is on
		/// screen, lerps every element toward the open or closed end over notesMenuDuration, then
		/// snaps everything to the exact end values.
		/// </summary>
		private IEnumerator AnimateNotesPanel(bool isClosing)
		{
			// ---------------- LEFT COVER ----------------
			//Sprite transform
			var startX = leftCoverRectTransform.anchorMax.x;

			// ---------------- RIGHT COVER ----------------
			//Sprite alpha
			var startCoverA = rightCoverImage.color.a;

			// ---------------- BUTTON ICONS ----------------
			//Back sprite alpha
			var startBackIconA = backIcon.color.a;
			var startBackIconX = backIconRT.anchoredPosition.x;

			//Forward sprite alpha
			var startForwardIconA = forwardIcon.color.a;
			var startForwardIconX = forwardIconRT.anchoredPosition.x;

			// ----------------- BUTTON TEXT -----------------
			var startTextX = textRectTransform.anchoredPosition.x;

			// ---------------- ANIMATION ENDS ---------------
			//Content shifts
			var endX = isClosing ? 0.0f : 1.0f;

			//Content alpha
			var endAlpha = isClosing ? 0.0f : 1.0f;

			//Back icon
			var endBackIconA = isClosing ? 0.0f : 1.0f;
			// With the 16 offset, opening moves the back icon from 0 to 16 and the forward icon
			// from -16 to 0; closing reverses both.
			var endBackIconX = isClosing ? 0.0f : releaseIconPosOffset;

			//Forward icon
			var endForwardIconA = isClosing ? 1.0f : 0.0f;
			var endForwardIconX = isClosing ? -releaseIconPosOffset : 0.0f;

			//Text position
			var endTextX = isClosing ? -releaseTextPosOffset : releaseTextPosOffset;

			var smoothT = 0.0f;
			// A running canvas fade is stopped first so two fades never write the alpha at once.
			if (notesCanvasAnimationCoroutine != null)
				StopCoroutine(notesCanvasAnimationCoroutine);
			// When closing, the notes fade out and stop taking clicks before the covers move; when
			// opening, they appear only after the covers finish.
			if (isClosing)
			{
				notesCanvasAnimationCoroutine = StartCoroutine(AnimateNotesCanvas(notesCanvasFadeOutDuration));
				notesCanvas.blocksRaycasts = false;
			}
			// t advances by Time.smoothDeltaTime; with a 0.5 duration at about 60 frames per
			// second the loop runs roughly 30 frames, and a zero duration skips it so only the
			// final snap applies.
			for (var t = 0.0f; t < notesMenuDuration; t += Time.smoothDeltaTime)
			{
				// smoothT runs from 0 toward 1; the covers map it through openNotesCurve while the
				// icons and text use it linearly.
				smoothT = t / notesMenuDuration;

				//Left cover
				leftCoverRectTransform.SetAnchorMinX(Mathf.Lerp(startX, endX, openNotesCurve.Evaluate(smoothT)));
				// Anchor min, max and pivot share one x so the cover sits at that fraction of its
				// parent's width, and a zero anchored x keeps it exactly there.
				leftCoverRectTransform.SetAnchorMaxX(Mathf.Lerp(startX, endX, openNotesCurve.Evaluate(smoothT)));
				leftCoverRectTransform.SetPivotX(Mathf.Lerp(startX, endX, openNotesCurve.Evaluate(smoothT)));
				leftCoverRectTransform.SetAnchoredPosX(0.0f);

				//Right cover
				rightCoverImage.SetAlpha(Mathf.Lerp(startCoverA, endAlpha, openNotesCurve.Evaluate(smoothT)));

				//Back icon
				backIcon.SetAlpha(Mathf.Lerp(startBackIconA, endBackIconA, smoothT));
				backIconRT.SetAnchoredPosX(Mathf.Lerp(startBackIconX, endBackIconX, smoothT));

				//Forward icon
				forwardIcon.SetAlpha(Mathf.Lerp(startForwardIconA, endForwardIconA, smoothT));
				forwardIconRT.SetAnchoredPosX(Mathf.Lerp(startForwardIconX, endForwardIconX, smoothT));

				//Text
				textRectTransform.SetAnchoredPosX(Mathf.Lerp(startTextX, endTextX, smoothT));

				// One step per frame.
				yield return null;
			}

			if (!isClosing)
			{
				// Resets the content's vertical position before the notes fade in.
				contentRectTransform.SetAnchoredPosY(0.0f);

				notesCanvasAnimationCoroutine = StartCoroutine(AnimateNotesCanvas(notesCanvasFadeInDuration));

				notesCanvas.blocksRaycasts = true;
			}

			//Left cover
			leftCoverRectTransform.SetAnchorMinX(endX);
			// Needed because the loop exits before smoothT reaches 1, which would leave every
			// element short of its end value.
			leftCoverRectTransform.SetAnchorMaxX(endX);
			leftCoverRectTransform.SetPivotX(endX);
			leftCoverRectTransform.SetAnchoredPosX(0.0f);

			//Right cover
			rightCoverImage.SetAlpha(endAlpha);

			//Back icon
			backIcon.SetAlpha(endBackIconA);
			backIconRT.SetAnchoredPosX(endBackIconX);

			//Forward icon
			forwardIcon.SetAlpha(endForwardIconA);
			forwardIconRT.SetAnchoredPosX(endForwardIconX);

			//Text
			textRectTransform.SetAnchoredPosX(endTextX);

			// Toggled only here, after the opening branch started its fade, which has already read
			// the old value.
			isReleasePanelOpen = !isReleasePanelOpen;

			// Clearing the handle lets the next click start a new animation.
			notesPanelAnimationCoroutine = null;
		}

		/// <summary>
		/// Lerps the canvas alpha linearly from its current value over duration, then sets the
		/// exact end; the target is read from isReleasePanelOpen on the first step, giving 1 while
		/// opening and 0 while closing, and a zero duration sets it at once.
		/// </summary>
		private IEnumerator AnimateNotesCanvas(float duration)
		{
			var startCanvasA = notesCanvas.alpha;
			var endAlpha = isReleasePanelOpen ? 0.0f : 1.0f;

			for (var t = 0.0f; t < duration; t += Time.smoothDeltaTime)
			{
				notesCanvas.alpha = Mathf.Lerp(startCanvasA, endAlpha, t / duration);
				yield return null;
			}

			notesCanvas.alpha = endAlpha;

			// Cleared so AnimateNotesPanel only stops a fade that is still running.
			notesCanvasAnimationCoroutine = null;
		}
	}
}
