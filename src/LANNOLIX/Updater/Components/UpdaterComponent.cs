/*
 * Drives the updater screen through to the play or retry choice. Start resets the status text and
 * meter, wires the buttons and starts ApplyUpdates, which subscribes to the Updater singleton's
 * status, release-notes and background events for the length of one ApplyUpdate run. While
 * isApplyingUpdates is set, Update feeds the updater's progress to the meter each frame; once the
 * meter has settled and the updater is no longer busy, it shows success or failure from
 * IsUpdatePending. OnUpdateComplete prepares the error popup text and sends analytics, while
 * Update is what shows the popup.
 */
using UnityEngine;
using LANNOLIX.Updater.NewRelic;
using LANNOLIX.Localization;
using LANNOLIX.NewRelic;
using System.Diagnostics;
using LANNOLIX.Updater.Components.ReleaseNotes;
using LANNOLIX.Updater.Utility;
using UnityEngine.UI;
using System.Collections;

namespace LANNOLIX.Updater.Components
{
	public class UpdaterComponent : MonoBehaviour
	{
		[SerializeField]
		private LocText statusLocText;

		[SerializeField]
		private ReleaseNotesView releaseNotesView;

		[SerializeField]
		private Button playButton;

		[SerializeField]
		private Button retryButton;

		[SerializeField]
		private Button supportButton;

		[SerializeField]
		private MarketingArtView marketingArtView;

		[SerializeField]
		private ErrorPopup errorPopup;

		[SerializeField]
		private MeterController meterController;

		/// <summary>
		/// Set by ApplyUpdates and cleared only by Update once the result is shown; retry checks it
		/// so runs never overlap.
		/// </summary>
		private bool isApplyingUpdates;

		private void Start()
		{
			statusLocText.SetTextDirect(string.Empty);
			meterController.SetFillAmount(0.0f);
			meterController.SetState(MeterController.MeterState.InProgress);

			// Play button logic
			playButton.interactable = false;
			playButton.onClick.AddListener(OnPlayButtonClicked);

			// Retry button logic
			retryButton.interactable = false;
			retryButton.onClick.AddListener(OnRetryButtonClicked);

			// Support button logic
			supportButton.onClick.AddListener(OnSupportButtonClicked);

			isApplyingUpdates = false;
			StartCoroutine(ApplyUpdates());
		}

		private IEnumerator ApplyUpdates()
		{
			// Do updater stuff
			isApplyingUpdates = true;
			// Handlers are attached only for this run and detached once ApplyUpdate's enumerator
			// finishes, so a retry subscribes again without doubling them.
			Updater.Instance.OnStatusChanged += UpdateInProgressStatus;
			Updater.Instance.OnReleaseNotesAvailable += OnReleaseNotesAvailable;
			Updater.Instance.OnBackgroundTextureAvailable += OnBackgroundTextureAvailable;
			// Waits on the updater's own enumerator, passing OnUpdateComplete as its completion
			// callback.
			yield return Updater.Instance.ApplyUpdate(OnUpdateComplete);
			Updater.Instance.OnStatusChanged -= UpdateInProgressStatus;
			Updater.Instance.OnReleaseNotesAvailable -= OnReleaseNotesAvailable;
			Updater.Instance.OnBackgroundTextureAvailable -= OnBackgroundTextureAvailable;
		}

		private void UpdateInProgressStatus(Updater.Status status)
		{
			switch (status)
			{
				// Statuses not listed here leave the current text unchanged.
				case Updater.Status.ReleaseNotes:
				case Updater.Status.RetrievingBackground:
					statusLocText.SetTextByID("status_checking");
					break;
				case Updater.Status.Downloading:
					statusLocText.SetTextByID("status_downloading");
					break;
				case Updater.Status.Applying:
				case Updater.Status.Extracting:
				case Updater.Status.GrantingPermissions:
					statusLocText.SetTextByID("status_applying");
					break;
			}
		}

		private void OnReleaseNotesAvailable(LANNOLIX.Updater.ReleaseNotes releaseNotes)
		{
			// Only the first notes delivered are shown; later ones are ignored.
			if (!releaseNotesView.IsInitialized)
			{
				releaseNotesView.Initialize(releaseNotes);
			}
		}

		private void OnBackgroundTextureAvailable(Texture texture)
		{
			// Each non-null texture is added, and showing is started only when the art view is not
			// already showing.
			if (texture != null)
			{
				marketingArtView.AddMarketingArt(texture);
				if (!marketingArtView.IsShowingArt)
				{
					marketingArtView.ShowArt();
				}
			}
		}

		/// <summary>
		/// This function will be called when all updater tasks are complete
		/// </summary>
		private void OnUpdateComplete(UpdaterResult updaterResult)
		{
			// Only the popup's text is set here; Update shows the popup once the meter settles and
			// an update is still pending.
			if (!updaterResult.Success)
			{
				errorPopup.SetTitle(LocalizationManager.Instance.GetString("error_generic_title"));
				errorPopup.SetMessage(LocalizationManager.Instance.GetString("error_generic_body"));
			}
			SendUpdaterAnalytics(updaterResult);
		}

		/// <summary>
		/// Sends analytics for updater success or failure.
		/// </summary>
		private void SendUpdaterAnalytics(UpdaterResult updaterResult)
		{
			// Without a ready analytics manager the result is only logged, not sent.
			if (NewRelicManager.Instance == null || !NewRelicManager.Instance.IsInitialized)
			{
				UnityEngine.Debug.LogError("Failed to send updater analytics.");
			}
			else
			{
				InsightsEvent newRelicEvent = null;
				if (updaterResult.Success)
				{
					newRelicEvent = InsightsEvent.GetSESEvent("PatcherSuccess");
				}
				else
				{
					newRelicEvent = InsightsEvent.GetSESEvent("PatcherFailure");
					// Failure events carry the reached progress plus the error's message and stack
					// trace.
					newRelicEvent.Add("progress", updaterResult.Progress);
					newRelicEvent.Add("message", updaterResult.Error.ErrorMessage);
					newRelicEvent.Add("stacktrace", updaterResult.Error.StackTrace);
				}
				NewRelicManager.Instance.API.Post(newRelicEvent);
			}
		}

		private void Update()
		{
			if (!isApplyingUpdates)
			{
				return;
			}
			// Fed every frame; the meter animates up toward a higher value and drops at once to a
			// lower one.
			meterController.SetFillAmount(Updater.Instance.Progress);

			// Waiting for IsAnimating lets the meter visibly reach its final fill first; for
			// example, progress 1.0 with the meter at 0.8 and a 0.25 fill time needs about 0.05
			// seconds more.
			if (!meterController.IsAnimating && !Updater.Instance.IsBusy)
			{
				isApplyingUpdates = false;
				// An update still pending after the run means it did not complete, so play is
				// withheld and retry offered.
				if (!Updater.Instance.IsUpdatePending)
				{
					statusLocText.SetTextByID("status_success");
					playButton.interactable = true;
					retryButton.interactable = false;
					meterController.SetState(MeterController.MeterState.Success);
				}
				else
				{
					statusLocText.SetTextByID("status_fail");
					playButton.interactable = false;
					retryButton.interactable = true;
					errorPopup.Show();
					meterController.SetState(MeterController.MeterState.Fail);
				}
			}
		}

		private void OnDestroy()
		{
			playButton.onClick.RemoveListener(OnPlayButtonClicked);
			retryButton.onClick.RemoveListener(OnRetryButtonClicked);
			supportButton.onClick.RemoveListener(OnSupportButtonClicked);
		}

		private void OnPlayButtonClicked()
		{
			// The TryGet results are not checked; any exception from starting the process is
			// logged and posted as an analytics event.
			CommandLineArgs.TryGet("--launchAppAt", out string launchAppAt);
			CommandLineArgs.TryGet("--launchAppWithArgs", out string launchAppWithArgs);
			try
			{
				UnityEngine.Debug.Log($"Launching app at: '{launchAppAt}' with arguments: '{launchAppWithArgs}'");
				var process = Process.Start(launchAppAt, launchAppWithArgs);
				// The updater quits only when a process was returned; otherwise it stays open.
				if (process != null)
				{
					Application.Quit();
				}
			}
			catch (System.Exception e)
			{
				UnityEngine.Debug.LogError(e);
				NewRelicManager.Instance.API.Post(InsightsEvent.GetSESExceptionEvent(e));
			}
		}

		private void OnRetryButtonClicked()
		{
			// Retry is refused while a run is still active.
			if (isApplyingUpdates)
			{
				UnityEngine.Debug.LogError("Failed to retry due to inprogress update");
				return;
			}

			NewRelicManager.Instance.API.Post(InsightsEvent.GetSESEvent("PatcherRetry"));
			retryButton.interactable = false;
			meterController.SetState(MeterController.MeterState.InProgress);
			errorPopup.Hide();
			// Restarting resubscribes the handlers and, by setting isApplyingUpdates, resumes the
			// Update loop.
			StartCoroutine(ApplyUpdates());
		}

		private void OnSupportButtonClicked()
		{
			NewRelicManager.Instance.API.Post(InsightsEvent.GetSESEvent("PatcherSupport"));
			// The support event is posted even when no support URL is configured to open.
			if (Updater.Instance.ConfigurationData != null && !string.IsNullOrEmpty(Updater.Instance.ConfigurationData.SupportUrl))
			{
				Application.OpenURL(Updater.Instance.ConfigurationData.SupportUrl);
			}
		}
	}
}
