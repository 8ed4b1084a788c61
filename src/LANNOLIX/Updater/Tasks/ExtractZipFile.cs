/*
 * Replaces a directory with the contents of a zip archive in one synchronous step. Execute deletes
 * the existing target directory recursively, extracts every entry and reports Progress as either 0
 * or 1. It invokes the callback and then yields once, so all the file work happens in the first
 * MoveNext.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.IO.Compression;
using UnityEngine;

using LANNOLIX.Updater.Tasks.Interface;

namespace LANNOLIX.Updater.Tasks
{
    public class ExtractZipFile : IUpdaterTask
    {
        public int Id { get; private set; }
        public float Progress { get; private set; }

        private string sourceZipFilePath;
        private string targetDirectoryPath;

        public ExtractZipFile(int id, string sourceZipFilePath, string targetDirectoryPath)
        {
            Id = id;

            this.sourceZipFilePath = sourceZipFilePath;
            this.targetDirectoryPath = targetDirectoryPath;
        }

        public IEnumerator Execute(Action<UpdaterResult> onComplete)
        {
            Progress = 0f;

            UpdaterResult result = new UpdaterResult();

            try
            {
                // A null or empty target skips the deletion; ExtractToDirectory then throws and
                // the catch reports failure.
                if (!string.IsNullOrEmpty(targetDirectoryPath) && Directory.Exists(targetDirectoryPath))
                {
                    Directory.Delete(targetDirectoryPath, true);
                }

                // Registering the code pages provider makes code page 850 available to
                // Encoding.GetEncoding, and that encoding is passed for the archive's entry names.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

                ZipFile.ExtractToDirectory(sourceZipFilePath, targetDirectoryPath, Encoding.GetEncoding(850));

                Progress = 1f;

                result.Success = true;
                result.Progress = Progress;
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Exception: '{ex}'");

                result.Success = false;
                result.Progress = Progress;
                result.Error = new UpdaterError()
                {
                    ErrorMessage = $"[({Id}){GetType()}]: Exception: {ex.GetType()}",
                    StackTrace = ex.StackTrace,
                };
            }

            onComplete?.Invoke(result);

            yield return null;
        }
    }
}
