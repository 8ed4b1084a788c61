/*
 * Copies every file under a source directory into an installation directory, keeping relative
 * paths and skipping paths that contain a given substring. Execute lists the files once, then
 * copies them in order, yielding a frame after every ten copies. It reports success or the first
 * failure through its callback. The file list and copy position live in fields, so a later Execute
 * on the same instance continues from the file that failed instead of starting over.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using LANNOLIX.Updater.Tasks.Interface;
using LANNOLIX.Updater.Configuration;

namespace LANNOLIX.Updater.Tasks
{
    public class InstallArtifacts : IUpdaterTask
    {
        public int Id { get; private set; }
        public float Progress { get; private set; }

        public string SourceDirectory { get; private set; }
        public string TargetDirectory { get; private set; }
        public string IgnorePathsContaining { get; private set; }
        public CleanupOptions CleanupOptions { get; private set; }
        
        /// <summary>
        /// isDirty makes the next Execute build the file list; it is true only from construction
        /// until that listing succeeds.
        /// </summary>
        private bool isDirty;
        private List<string> relativeSourceFilePaths;
        /// <summary>
        /// Index into relativeSourceFilePaths of the next file to copy, and the numerator of
        /// Progress.
        /// </summary>
        private int numCopied;

        public InstallArtifacts(int id, string sourceDirectory, string targetDirectory, string ignorePathsContaining, CleanupOptions cleanupOptions = CleanupOptions.None)
        {
            Id = id;

            SourceDirectory = sourceDirectory;
            TargetDirectory = targetDirectory;
            IgnorePathsContaining = ignorePathsContaining;
            CleanupOptions = cleanupOptions;

            isDirty = true;
            Progress = 0f;
            numCopied = 0;
        }

        public IEnumerator Execute(Action<UpdaterResult> onComplete)
        {
            UpdaterResult result = null;

            // This check comes before the listing, so a missing target fails without reading the
            // source directory.
            if (string.IsNullOrEmpty(TargetDirectory))
            {
                result = new UpdaterResult()
                {
                    Success = false,
                    Progress = Progress,
                    Error = new UpdaterError()
                    {
                        ErrorMessage = $"[({Id}){GetType()}] Missing installation directory.",
                    },
                };

                onComplete?.Invoke(result);

                yield break;
            }
            
            // Only retrieve the new files to install if the source directory has changed.
            if (isDirty)
            {
                // A missing or empty source directory fails here and leaves isDirty true, so a
                // later call lists again.
                if (!GetRelativeFilePathsInDirectory(SourceDirectory, out relativeSourceFilePaths, IgnorePathsContaining))
                {
                    result = new UpdaterResult()
                    {
                        Success = false,
                        Progress = Progress,
                        Error = new UpdaterError()
                        {
                            ErrorMessage = $"[({Id}){GetType()}] Failed to retrieve source files.",
                        },
                    };

                    onComplete?.Invoke(result);

                    yield break;
                }

                isDirty = false;
                numCopied = 0;
                Progress = 0f;

                yield return null;
            }

            // Copy files from source directory to installation directory.
            while (numCopied < relativeSourceFilePaths.Count)
            {
                string relativeFilePath = relativeSourceFilePaths[numCopied];

                string sourceFilePath = Path.Combine(SourceDirectory, relativeFilePath);
                string targetFilePath = Path.Combine(TargetDirectory, relativeFilePath);

                try
                {
                    Debug.Log($"Copying file: '{sourceFilePath}' => '{targetFilePath}'");

                    // An existing target has its read-only flag cleared, because File.Copy with
                    // overwrite throws on a read-only destination; a new target needs its parent
                    // folders created first.
                    if (File.Exists(targetFilePath))
                    {
                        FileInfo fileInfo = new FileInfo(targetFilePath);
                        fileInfo.IsReadOnly = false;
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(targetFilePath));
                    }

                    File.Copy(sourceFilePath, targetFilePath, overwrite: true);
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"Exception: '{ex}'");

                    result = new UpdaterResult()
                    {
                        Success = false,
                        Progress = Progress,
                        Error = new UpdaterError()
                        {
                            ErrorMessage = $"[({Id}){GetType()}]: Exception: {ex.GetType()}",
                            StackTrace = ex.StackTrace,
                        },
                    };

                    // numCopied is not advanced past the failed file, so that file is the first
                    // one tried on the next Execute.
                    onComplete?.Invoke(result);

                    yield break;
                }

                numCopied++;
                Progress = (float)numCopied / relativeSourceFilePaths.Count;
                // With 25 files the loop yields after files 10 and 20, with Progress 0.4 and 0.8,
                // but not after the last file; an empty list skips the loop and still succeeds.
                if (numCopied < relativeSourceFilePaths.Count && (numCopied % 10) == 0)
                {
                    yield return null;
                }
            }

            yield return null;

            Debug.Log("Cleanup Disabled.");

            Progress = 1.0f;

            result = new UpdaterResult()
            {
                Success = true,
                Progress = Progress,
            };

            onComplete?.Invoke(result);
        }

        private static bool GetRelativeFilePathsInDirectory(string directory, out List<string> relativeFilePaths, string ignorePathsContaining = null)
        {
            relativeFilePaths = new List<string>();

            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                Debug.LogWarning("Missing source directory.");

                return false;
            }

            string[] filesInDirectory = Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
            if (filesInDirectory != null)
            {
                foreach (string file in filesInDirectory)
                {
                    // Relative paths come from cutting off the directory's length and then any
                    // leading separators. For directory C:/src and file C:/src/Data/a.bin this
                    // gives Data/a.bin, whether or not the directory string ended with a
                    // separator.
                    string relativeFilePath = file.Remove(0, directory.Length);
                    relativeFilePath = relativeFilePath.TrimStart('/', '\\');

                    // The ignore test is an ordinal, case-sensitive substring match anywhere in
                    // the relative path, so ignoring logs also drops old_logs/x.txt.
                    if (!string.IsNullOrEmpty(ignorePathsContaining) && relativeFilePath.Contains(ignorePathsContaining))
                    {
                        Debug.Log($"Ignoring file: <color=orange>'{relativeFilePath}'</color>");

                        continue;
                    }

                    relativeFilePaths.Add(relativeFilePath);
                }
            }

            return true;
        }
    }
}
