/*
 * Fetches release-notes JSON through a SendWebRequest task and deserializes it with Json.NET into
 * a ReleaseNotes object, published through the ReleaseNotes setter. Execute advances the inner
 * enumerator itself, one step per frame, and copies its Progress. It forwards the result the inner
 * task reports, which after a successful download is the one built by ProcessWebRequestContent.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

using LANNOLIX.Updater.Tasks.Interface;
using LANNOLIX.Updater.Manifest;

namespace LANNOLIX.Updater.Tasks
{
    public class DownloadReleaseNotes : IUpdaterTask
    {
        public int Id { get; private set; }
        public float Progress { get; private set; }
        public ReleaseNotes ReleaseNotes
        {
            get => releaseNotes;

            private set
            {
                // The comparison is by reference: OnReleaseNotesChanged subscribers are called for
                // each newly deserialized object, but not when null replaces null.
                if (releaseNotes != value)
                {
                    releaseNotes = value;

                    OnReleaseNotesChanged?.Invoke(releaseNotes);
                }
            }
        }

        /// <summary>
        /// Delegate when when the retrieved release notes has changed.
        /// </summary>
        public event System.Action<ReleaseNotes> OnReleaseNotesChanged;

        private string url;
        private ReleaseNotes releaseNotes;

        public DownloadReleaseNotes(int id, string url)
        {
            Id = id;

            this.url = url;
        }

        public IEnumerator Execute(System.Action<UpdaterResult> onComplete)
        {
            UpdaterResult taskResult = null;

            SendWebRequest sendWebRequestTask = new SendWebRequest(
                Id,
                url,
                createWebRequest: CreateWebRequest,
                processWebRequestContent: ProcessWebRequestContent);

            IEnumerator taskEnumerator = sendWebRequestTask.Execute((UpdaterResult result) =>
            {
                taskResult = result;
            });

            // The inner task invokes the callback just before it finishes, so taskResult is set by
            // the time this loop ends.
            while (taskEnumerator.MoveNext())
            {
                Progress = sendWebRequestTask.Progress;

                yield return null;
            }

            onComplete?.Invoke(taskResult);
        }

        private UnityWebRequest CreateWebRequest(string url)
        {
            return UnityWebRequest.Get(url);
        }

        private UpdaterResult ProcessWebRequestContent(UnityWebRequest unityWebRequest)
        {
            // Starts as a success carrying the current mirrored progress. Only a deserialization
            // exception changes it, setting Success false and an error with the task Id, this type
            // and the exception type.
            UpdaterResult result = new UpdaterResult()
            {
                Success = true,
                Progress = Progress,
            };

            try
            {
                ReleaseNotes = JsonConvert.DeserializeObject<ReleaseNotes>(unityWebRequest.downloadHandler.text);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Exception: '{ex}'");

                result.Success = false;
                result.Error = new UpdaterError()
                {
                    ErrorMessage = $"[({Id}){GetType()}]: Exception: {ex.GetType()}",
                    StackTrace = ex.StackTrace,
                };
            }

            return result;
        }
    }
}
