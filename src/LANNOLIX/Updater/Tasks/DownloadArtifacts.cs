/*
 * Downloads one file through a SendWebRequest task, optionally checking its MD5, and writes the
 * bytes to a local path. Execute drives the inner task's enumerator itself, one step per frame,
 * copies its Progress and passes on whatever result the inner task reports. The file write happens
 * in ProcessWebRequestContent, which SendWebRequest calls only after a successful, verified
 * download.
 */
using System;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

using LANNOLIX.Updater.Tasks.Interface;
using LANNOLIX.Updater.Manifest;

namespace LANNOLIX.Updater.Tasks
{
    public class DownloadArtifacts : IUpdaterTask
    {
        public int Id { get; private set; }
        public float Progress { get; private set; }

        private string artifactUrl;
        private string targetFilePath;
        private string md5Hash;

        public DownloadArtifacts(int id, string artifactUrl, string targetFilePath, string md5Hash = null)
        {
            Id = id;
            
            this.artifactUrl = artifactUrl;
            this.targetFilePath = targetFilePath;
            this.md5Hash = md5Hash;
        }

        public IEnumerator Execute(System.Action<UpdaterResult> onComplete)
        {
            UpdaterResult taskResult = null;

            SendWebRequest sendWebRequestTask = new SendWebRequest(
                Id,
                artifactUrl,
                createWebRequest: CreateWebRequest,
                processWebRequestContent: ProcessWebRequestContent,
                md5HashString: md5Hash);

            IEnumerator taskEnumerator = sendWebRequestTask.Execute((UpdaterResult result) =>
            {
                taskResult = result;
            });
            
            // The inner task invokes the callback above just before it finishes, so taskResult is
            // set by the time this loop ends.
            while (taskEnumerator.MoveNext())
            {
                Progress = sendWebRequestTask.Progress;

                yield return null;
            }

            onComplete?.Invoke(taskResult);
        }

        private UnityWebRequest CreateWebRequest(string url)
        {
            return UnityWebRequest.Get(artifactUrl);
        }

        /// <summary>
        /// Its returned result replaces SendWebRequest's own result. An exception while creating
        /// the directory or writing the file yields Success false, with an error naming the task
        /// Id, this type and the exception type. On success, Progress is set to 1.
        /// </summary>
        private UpdaterResult ProcessWebRequestContent(UnityWebRequest unityWebRequest)
        {
            UpdaterResult result = new UpdaterResult()
            {
                Success = true,
                Progress = Progress,
            };

            try
            {
                // Create directory if it doesn't exist
                Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath));

                // Save downloaded file
                using (MemoryStream stream = new MemoryStream(unityWebRequest.downloadHandler.data))
                using (FileStream fileStream = File.Create(targetFilePath))
                {
                    // The target is opened with File.Create, which replaces any existing file at
                    // that path, and the whole downloaded buffer is copied in one call.
                    stream.CopyTo(fileStream);
                }

                Progress = 1.0f;

                result.Success = true;
                result.Progress = Progress;
                result.Error = null;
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
