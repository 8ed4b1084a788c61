/*
 * Runs a UnityWebRequest with retries, an idle timeout and optional MD5 verification, and serves
 * as the shared transport for the download tasks. The caller supplies createWebRequest to build a
 * fresh request for each attempt, and processWebRequestContent to turn a verified response into
 * the final result. Execute yields once per frame while waiting and stops after the first
 * successful attempt or after numAttempts failures. It invokes its callback with the last result
 * before a final yield.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;

using LANNOLIX.Updater.Tasks.Interface;

namespace LANNOLIX.Updater.Tasks
{
    public class SendWebRequest : IUpdaterTask
    {
        public int Id { get; private set; }
        public float Progress { get; private set; }

        private float timeout;
        private int numAttempts;
        private float cooldownSeconds;

        private string url;
        private string md5HashString;

        private Func<string, UnityWebRequest> createWebRequest;
        private Func<UnityWebRequest, UpdaterResult> processWebRequestContent;

        public SendWebRequest(int id, string url, Func<string, UnityWebRequest> createWebRequest, Func<UnityWebRequest, UpdaterResult> processWebRequestContent, string md5HashString = null, float timeout = 30.0f, int numAttempts = 3, float cooldownSeconds = 1f)
        {
            Id = id;

            this.url = url;
            this.md5HashString = md5HashString;

            // The constructor enforces limits: a timeout of 0 turns the idle check off, at least
            // one attempt is made, and the cooldown between attempts is at least 0.1 seconds; for
            // example, numAttempts -2 becomes 1.
            this.timeout = Math.Max(0.0f, timeout);
            this.numAttempts = Math.Max(1, numAttempts);
            this.cooldownSeconds = Math.Max(0.1f, cooldownSeconds);

            this.createWebRequest = createWebRequest;
            this.processWebRequestContent = processWebRequestContent;
        }

        public IEnumerator Execute(Action<UpdaterResult> onComplete)
        {
            Progress = 0f;

            // Make 3 attempts if there are errors while downloading.
            UpdaterResult result = new UpdaterResult();
            // The loop ends once result.Success is true or the attempts run out. The success path
            // also sets attempt to numAttempts, so an unsuccessful result from
            // processWebRequestContent is not retried.
            for (int attempt = 0; attempt < numAttempts && !result.Success; attempt++)
            {
                UnityWebRequest unityWebRequest = createWebRequest.Invoke(url);

                UnityWebRequestAsyncOperation operation = unityWebRequest.SendWebRequest();

                // Yield to make sure the operation has been initalized.
                yield return null;

                // Wait until the operation has completed, if there is a timeout,
                // stop execution of the current attempt if data has not changed by the given amount.
                float timeSpentIdle = 0.0f;
                ulong downloadedByteCount = 0;
                while (!operation.isDone)
                {
                    if (timeout > 0.0f)
                    {
                        // downloadedBytes is unsigned, so the less-than test comes before the
                        // subtraction. Idle time grows only on frames with no new bytes: with the
                        // default 30 seconds, a request that stalls for 30 seconds of frame time
                        // is aborted. The abort completes the operation, which then goes through
                        // the error checks below.
                        if (unityWebRequest.downloadedBytes < downloadedByteCount || (unityWebRequest.downloadedBytes - downloadedByteCount) == 0)
                        {
                            timeSpentIdle += Time.deltaTime;
                            if (timeSpentIdle >= timeout)
                            {
                                // Aborting operation, we should be able to finish the 'while' loop.
                                unityWebRequest.Abort();
                            }
                        }
                        else
                        {
                            timeSpentIdle = 0.0f;
                            downloadedByteCount = unityWebRequest.downloadedBytes;
                            // Progress only moves forward, and it changes only on frames that
                            // received bytes while the timeout is enabled.
                            Progress = Mathf.Clamp01(Mathf.Max(Progress, operation.progress));
                        }
                    }

                    yield return null;
                }

                // Check for errors.
                bool success = true;
                // A response with zero downloaded bytes counts as a failure even without a network
                // or HTTP error.
                if (unityWebRequest.isNetworkError || unityWebRequest.isHttpError || unityWebRequest.downloadedBytes == 0)
                {
                    success = false;
                    result.Error = new UpdaterError()
                    {
                        ErrorMessage = $"[({Id}){GetType()}] {unityWebRequest.error}"
                    };
                }
                else if (unityWebRequest.downloadHandler == null || unityWebRequest.downloadHandler.data == null)
                {
                    success = false;
                    result.Error = new UpdaterError()
                    {
                        ErrorMessage = $"[({Id}){GetType()}] Invalid web request data."
                    };
                }
                else if (!string.IsNullOrEmpty(md5HashString))
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        // The computed hash is lowercase hex without dashes and is compared
                        // exactly, so the expected string must be in the same form.
                        string calculatedHash = BitConverter.ToString(md5.ComputeHash(unityWebRequest.downloadHandler.data)).Replace("-", string.Empty).ToLower();

                        Debug.Log($"Verifying MD5 Hash ({Id} - {url}): {calculatedHash}");

                        if (calculatedHash != md5HashString)
                        {
                            success = false;
                            result.Error = new UpdaterError()
                            {
                                ErrorMessage = $"[({Id}){GetType()}] Validation failed. Hash mismatch! Expected '{md5HashString}' but found '{calculatedHash}'."
                            };
                        }
                    }
                }

                if (success)
                {
                    Progress = 1.0f;

                    result.Success = true;
                    result.Progress = Progress;
                    result.Error = null;

                    if (processWebRequestContent != null)
                    {
                        // The processor's result replaces this one entirely and runs before the
                        // request is disposed below, so the processor must read the response
                        // during this call.
                        result = processWebRequestContent.Invoke(unityWebRequest);
                    }

                    attempt = numAttempts; // To escape the attempt loop.
                }
                else
                {
                    Progress = 0f;

                    result.Success = false;
                    result.Progress = Progress;

                    Debug.LogError($"Error! Attempt {attempt + 1}/{numAttempts}: {result.Error.ErrorMessage}");

                    // The cooldown is skipped after the last attempt; with 3 attempts it applies
                    // only after the first and second failures.
                    if (attempt < numAttempts - 1)
                    {
                        yield return new WaitForSeconds(cooldownSeconds);
                    }
                }

                unityWebRequest.Dispose();
            }

            onComplete?.Invoke(result);

            yield return null;
        }
    }
}
