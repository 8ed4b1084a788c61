using LANNOLIX.Updater.Configuration;
using LANNOLIX.Updater.Manifest;
using LANNOLIX.Updater.Tasks;
using LANNOLIX.Updater.Tasks.Interface;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LANNOLIX.Updater
{
    /// <summary>
    /// Singleton that runs the update as a queue of tasks, each with its own share of the progress
    /// bar.
    /// </summary>
    public class Updater : IDisposable
    {
        /// <summary>
        /// Task IDs are cast to this enum, so the numbers here must match the IDs given to the
        /// tasks.
        /// </summary>
        public enum Status
        {
            Idle = 0,
            RetrievingManifest = 1,
            ReleaseNotes = 2,
            RetrievingBackground = 3,
            Downloading = 4,
            Extracting = 5,
            GrantingPermissions = 6,
            Applying = 7
        }

        public static Updater Instance { get; private set; }

        public event Action<Status> OnStatusChanged;
        public event Action<ReleaseNotes> OnReleaseNotesAvailable;
        public event Action<Texture> OnBackgroundTextureAvailable;

        private string tempFolderPath;

        public static Updater CreateInstance()
        {
            if (Instance == null)
                Instance = new Updater();
            return Instance;
        }

        /// <summary>
        /// Starts true, so the first ApplyUpdate always runs the queue.
        /// </summary>
        public bool IsUpdatePending { get; private set; } = true;

        private Updater() { }

        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Any status other than Idle counts as busy.
        /// </summary>
        public bool IsBusy { get { return CurrentStatus != Status.Idle; } }
        public float Progress { get; private set; }
        public ConfigurationData ConfigurationData { get; private set; }

        Status status;
        public Status CurrentStatus
        {
            get { return status; }
            private set
            {
                // Listeners hear only real changes; several textures in a row raise
                // RetrievingBackground once.
                if (status != value)
                {
                    status = value;
                    OnStatusChanged?.Invoke(status);
                }
            }
        }

        private Queue< Tuple< IUpdaterTask, TaskMetaData> > taskQueue;
        private UpdaterManifest manifest;


        public void Dispose()
        {
            Cleanup();
            // Cleanup runs before Instance is cleared, because it returns early when there is no
            // instance.
            Instance = null;
        }

        public void Initialize(ConfigurationData configurationData)
        {
            if (IsInitialized)
            {
                Debug.LogError("Failed to initialize updater. Already initialized.");
                return;
            }

            ConfigurationData = configurationData;
            CurrentStatus = Status.Idle;
            // Deleted by Cleanup both on initialisation and after a successful update.
            this.tempFolderPath = Path.Combine(Application.temporaryCachePath, "TEMP_" + Application.productName);
            taskQueue = new Queue< Tuple< IUpdaterTask, TaskMetaData> >();

            // Queue the download manifest task first.
            EnqueueInitializationTasks();

            // Removes leftovers of an earlier run. The path must already be set.
            Cleanup();

            IsInitialized = true;
        }

        public IEnumerator ApplyUpdate( Action< UpdaterResult> onUpdateComplete)
        {
            UpdaterResult finalResult = null;

            // Reached only after Initialize, and only when no run is in progress.
            if ( IsInitialized && !IsBusy )
            {
                // Check if the update was applied at some point in the past.
                // If it fails, it will keep IsUpdatePending as true so it can be reapplied.
                if ( !IsUpdatePending )
                {
                    Progress = 1.0f;
                    finalResult = new UpdaterResult()
                    {
                        Success = true,
                        Progress = 1.0f
                    };
                }

                // A task that fails stays at the head of the queue, so a later ApplyUpdate retries
                // it first.
                while ( finalResult == null )
                {
                    // Peek and take the first task and user data.
                    Tuple< IUpdaterTask, TaskMetaData > itemPair = taskQueue.Peek();

                    if ( itemPair == null || itemPair.Item1 == null || itemPair.Item2 == null )
                    {
                        string error = string.Format( "Null task object detected. Current status: '{0}'", CurrentStatus );
                        Debug.LogError( error );
                        finalResult = new UpdaterResult()
                        {
                            Success = false,
                            Progress = Progress,
                            Error = new UpdaterError()
                            {
                                ErrorMessage = error
                            }
                        };
                        break;
                    }

                    // Decompose.
                    IUpdaterTask itemTask = itemPair.Item1;
                    TaskMetaData itemData = itemPair.Item2;

                    // Indicate the task's ID as the current status.
                    CurrentStatus = ( Status ) itemTask.Id;

                    UpdaterResult taskResult = null;

                    // Capture the task result from the action.
                    // Execute the task until it's completion.
                    IEnumerator taskEnumerator = itemTask.Execute( ( UpdaterResult result ) => { taskResult = result; } );
                    // Each step of the task runs on its own frame. Progress is base + task
                    // progress × share; for example 0.20 + 0.5 × 0.30 = 0.35.
                    while ( taskEnumerator.MoveNext() )
                    {
                        // Calculate progress percentage based on task meta data and report back to the user.
                        Progress = Mathf.Clamp01( itemData.ProgressBarBaseValue + ( itemTask.Progress * itemData.ProgressBarFillAmount ) );
                        yield return null;
                    }

                    // Dequeue when the task completes successfully.
                    if ( taskResult.Success )
                    {
                        // The manifest task adds the remaining tasks through its callback while
                        // running, so the queue can grow before this dequeue.
                        taskQueue.Dequeue();
                        yield return null;
                    }

                    // If completed, break out of the infinite loop here with the result information.
                    // If failed, we break out of the infinite loop as well with fail information.
                    if ( ( taskResult.Success && taskQueue.Count == 0 ) || !taskResult.Success )
                    {
                        finalResult = taskResult;

                        // Assume the progress reported is full if the result was successful.
                        if( finalResult.Success )
                        {
                            Progress = 1.0f;
                        }
                        // If there was an error, just set it to the entry progress.
                        else
                        {
                            Progress = itemData.ProgressBarBaseValue;
                        }

                        finalResult.Progress = Progress;
                    }
                }

                // Cleanup resources from the updater.
                if( finalResult.Success )
                {
                    Cleanup();
                    IsUpdatePending = false;
                }
                else
                {
                    IsUpdatePending = true;
                }

                // Indicate that this updater returned to an Idle state.
                CurrentStatus = Status.Idle;
            }
            else
            {
                string error = !IsInitialized ? "Failed to apply update(s). Initialization error." : "Failed to apply update(s). Busy with status: " + CurrentStatus.ToString();
                finalResult = new UpdaterResult()
                {
                    Success = false,
                    Progress = 0.0f,
                    Error = new UpdaterError()
                    {
                        ErrorMessage = error
                    }
                };
            }

            onUpdateComplete?.Invoke( finalResult );
        }

        private void Cleanup()
        {
            if ( Instance == null )
                return;

            if ( !string.IsNullOrEmpty( tempFolderPath ) && Directory.Exists( tempFolderPath ) )
            {
                Directory.Delete( tempFolderPath, true );
            }
        }

        // Queues the manifest download, which queues the remaining tasks once the manifest is known.
        private void EnqueueInitializationTasks()
        {
            DownloadManifest manifestTask = new DownloadManifest(
                (int)Status.RetrievingManifest,
                ConfigurationData.ManifestUrl);

            // A null manifest adds no further tasks, so the queue empties after the manifest step.
            manifestTask.OnManifestChanged += ( UpdaterManifest manifest ) =>
            {
                this.manifest = manifest;

                // After downloading the manifest, enqueue post-init tasks.
                if ( manifest != null )
                {
                    EnqueuePostInitializationTasks();
                }
            };

            taskQueue.Enqueue( new Tuple<IUpdaterTask, TaskMetaData>(
                manifestTask,
                new TaskMetaData()
                {
                    ProgressBarBaseValue = 0.0f,
                    ProgressBarFillAmount = 0.05f
                } ) );
        }

        // In the case we know our manifest, it would be cleaner to start downloading step-by-step instead of combining into one call.
        private void EnqueuePostInitializationTasks()
        {
            // These stay null when the manifest has no compressed artifact, and are passed to the
            // tasks below as null.
            string archiveName = null;
            string zipPath = null;
            string extractionPath = null;

            if ( manifest.CompressedArtifact != null && !string.IsNullOrEmpty( manifest.CompressedArtifact.Url ) )
            {
                archiveName = Path.GetFileName( manifest.CompressedArtifact.Url );
                zipPath = Path.Combine( this.tempFolderPath, archiveName );
                extractionPath = Path.Combine( this.tempFolderPath, "Extracted" );
            }

            // Release notes are looked up by locale, falling back to "en".
            string locale = string.IsNullOrEmpty( ConfigurationData.Locale ) ? "en" : ConfigurationData.Locale;

            // Parameters used for assigning % fill values based on the BG image texture count.
            float baseTable = 0.05f;
            float fillValue = 0.05f;

            // Download release notes (5% bar area).
            if ( manifest.ReleaseNotes != null && manifest.ReleaseNotes.TryGetValue( locale, out string notesUrl ) )
            {
                // Download the release notes and report the results from the task.
                DownloadReleaseNotes releaseNotesTask = new DownloadReleaseNotes(
                    (int)Status.ReleaseNotes,
                    notesUrl );
                releaseNotesTask.OnReleaseNotesChanged += ( ReleaseNotes releaseNotes ) =>
                {
                    OnReleaseNotesAvailable?.Invoke( releaseNotes );
                };

                // Queue the task.
                taskQueue.Enqueue( new Tuple<IUpdaterTask, TaskMetaData>(
                    releaseNotesTask,
                    new TaskMetaData()
                    {
                        ProgressBarBaseValue = baseTable,
                        ProgressBarFillAmount = fillValue
                    } ) );
            }

            // Increment the base table value for the next stage.
            baseTable += fillValue;
            fillValue = 0.10f;

            // Get background images (10% shared among the textures).
            if ( manifest.BackgroundImages != null && manifest.BackgroundImages.Count > 0 )
            {
                // Allocate a fill value for each image.
                fillValue /= manifest.BackgroundImages.Count;

                // For each texture, download the bytes and create a texture.
                foreach ( UpdaterManifest.AssetInfo image in manifest.BackgroundImages )
                {
                    // Not required, but nice to have some error-checking.
                    string url = image.Url;
                    if( !string.IsNullOrEmpty( url ) )
                    {
                        // Download the texture and report the results from the task.
                        DownloadTexture textureTask = new DownloadTexture(
                            (int)Status.RetrievingBackground,
                            url,
                            image.MD5 );
                        textureTask.OnTextureChanged += ( Texture texture ) =>
                        {
                            OnBackgroundTextureAvailable?.Invoke( texture );
                        };

                        // Queue the task.
                        taskQueue.Enqueue( new Tuple<IUpdaterTask, TaskMetaData>(
                            textureTask,
                            new TaskMetaData()
                            {
                                ProgressBarBaseValue = baseTable,
                                ProgressBarFillAmount = fillValue
                            } ) );
                    }

                    // Increment the member table value per texture.
                    baseTable += fillValue;
                }
            }
            else
            {
                // Increment the table slightly to make up for the possible textures.
                baseTable += fillValue;
            }

            // Prepare the artifact download (30% area). Download the artifacts to the temp folder (verification included).
            fillValue = 0.30f;
            taskQueue.Enqueue( new Tuple<IUpdaterTask, TaskMetaData>(
                new DownloadArtifacts(
                    (int)Status.Downloading,
                    manifest.CompressedArtifact?.Url,
                    zipPath,
                    manifest.CompressedArtifact?.MD5 ),
                new TaskMetaData
                {
                    ProgressBarBaseValue = baseTable,
                    ProgressBarFillAmount = fillValue
                } ) );

            // Extract the zipped contents to a temporary folder (10% area).
            baseTable += fillValue;
            fillValue = 0.10f;
            taskQueue.Enqueue( new Tuple<IUpdaterTask, TaskMetaData>(
                new ExtractZipFile(
                    (int)Status.Extracting,
                    zipPath,
                    extractionPath ),
                new TaskMetaData
                {
                    ProgressBarBaseValue = baseTable,
                    ProgressBarFillAmount = fillValue
                } ) );

            // Grant usage permissions to the extracted EXE if any.
            baseTable += fillValue;
            fillValue = 0.10f;
            taskQueue.Enqueue( new Tuple<IUpdaterTask, TaskMetaData>(
                 new GrantExePermissions(
                     (int)Status.GrantingPermissions,
                     extractionPath ),
                 new TaskMetaData
                 {
                     ProgressBarBaseValue = baseTable,
                     ProgressBarFillAmount = fillValue
                 } ) );

            // Finally, copy to the target folder (30% area).
            baseTable += fillValue;
            fillValue = 0.30f;
            taskQueue.Enqueue( new Tuple<IUpdaterTask, TaskMetaData>(
                new InstallArtifacts(
                    (int)Status.Applying,
                    extractionPath,
                    ConfigurationData.InstallPath,
                    ConfigurationData.IgnorePath,
                    ConfigurationData.Cleanup ),
                new TaskMetaData
                {
                    ProgressBarBaseValue = baseTable,
                    ProgressBarFillAmount = fillValue
                } ) );
        }

        // Simple class used in the task queue that facilitates progress table calculation
        // for the corresponding updater task.
        private class TaskMetaData
        {
            public float ProgressBarBaseValue;
            public float ProgressBarFillAmount;
        }
    }
}
