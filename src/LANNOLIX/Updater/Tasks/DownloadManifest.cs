/*
 * Fetches the updater manifest JSON through a SendWebRequest task and deserializes it with
 * Json.NET into an UpdaterManifest. Execute drives the inner enumerator one step per frame,
 * mirrors its Progress and passes on its final result. Parsing happens in
 * ProcessWebRequestContent, which SendWebRequest calls only after a successful download, and the
 * parsed object is published through the Manifest setter.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

using LANNOLIX.Updater.Tasks.Interface;
using LANNOLIX.Updater.Manifest;

namespace LANNOLIX.Updater.Tasks
{
    public class DownloadManifest : IUpdaterTask
    {
        public int Id { get; private set; }
        public float Progress { get; private set; }
        public UpdaterManifest Manifest
        {
            get => manifest;

            private set
            {
                // OnManifestChanged fires only when the reference changes, so subscribers see each
                // newly parsed manifest but nothing when null replaces null.
                if (manifest != value)
                {
                    manifest = value;

                    OnManifestChanged?.Invoke(manifest);
                }
            }
        }

        /// <summary>
        /// Delegate when when the retrieved manifest has changed.
        /// </summary>
        public event System.Action<UpdaterManifest> OnManifestChanged;

        private string url;
        private UpdaterManifest manifest;

        public DownloadManifest(int id, string url)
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
            UpdaterResult result = new UpdaterResult()
            {
                Success = true,
                Progress = Progress,
            };

            try
            {
                // Json.NET returns null for the text null, which leaves Manifest null while the
                // result still reports success.
                Manifest = JsonConvert.DeserializeObject<UpdaterManifest>(unityWebRequest.downloadHandler.text);
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Exception: '{ex}'");

                // A parse failure makes the result unsuccessful, and SendWebRequest does not retry
                // it, because its attempt loop ends after any successful download.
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
