/*
 * Downloads an image through a SendWebRequest task that uses a texture download handler,
 * optionally checks the bytes against an MD5 string, and exposes the decoded Texture. Execute
 * steps the inner enumerator once per frame, copies its Progress and forwards its final result.
 * Decoding happens in ProcessWebRequestContent, which SendWebRequest calls only after a
 * successful, verified download.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

using LANNOLIX.Updater.Tasks.Interface;
using LANNOLIX.Updater.Manifest;

namespace LANNOLIX.Updater.Tasks
{
    public class DownloadTexture : IUpdaterTask
    {
        public int Id { get; private set; }
        public float Progress { get; private set; }
        public Texture Texture
        {
            get => texture;

            private set
            {
                // OnTextureChanged is raised only for a new reference, so subscribers get each
                // decoded texture once.
                if (texture != value)
                {
                    texture = value;

                    OnTextureChanged?.Invoke(texture);
                }
            }
        }

        /// <summary>
        /// Delegate when the retrieved texture has changed.
        /// </summary>
        public event System.Action<Texture> OnTextureChanged;

        private string url;
        private Texture texture;
        private string md5Hash;

        public DownloadTexture(int id, string url, string md5Hash = null)
        {
            Id = id;

            this.url = url;
            this.md5Hash = md5Hash;
        }

        public IEnumerator Execute(System.Action<UpdaterResult> onComplete)
        {
            UpdaterResult taskResult = null;

            SendWebRequest sendWebRequestTask = new SendWebRequest(
                Id,
                url,
                createWebRequest: CreateWebRequest,
                processWebRequestContent: ProcessWebRequestContent,
                md5HashString: md5Hash);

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
            // UnityWebRequestTexture.GetTexture attaches a DownloadHandlerTexture, which
            // DownloadHandlerTexture.GetContent in ProcessWebRequestContent needs to return the
            // texture.
            return UnityWebRequestTexture.GetTexture(url);
        }

        private UpdaterResult ProcessWebRequestContent(UnityWebRequest webRequest)
        {
            UpdaterResult result = new UpdaterResult()
            {
                Success = true,
                Progress = Progress,
            };

            try
            {
                // A decode that throws is reported as Success false with the task Id, this type
                // and the exception type, and SendWebRequest does not retry it.
                Texture = DownloadHandlerTexture.GetContent(webRequest);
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
