/*
 * Task that reports success at once: Execute sets Progress to 1, invokes the callback with Success
 * true and yields a single frame, without touching the filesystem.
 */
using System;
using System.Collections;
using UnityEngine;

using LANNOLIX.Updater.Tasks.Interface;

namespace LANNOLIX.Updater.Tasks
{
    public class GrantExePermissions : IUpdaterTask
    {
        public int Id { get; private set; }
        public float Progress { get; private set; }

        private string rootDirectory;

        public GrantExePermissions(int id, string rootDirectory)
        {
            Id = id;

            this.rootDirectory = rootDirectory;
        }

        public IEnumerator Execute(Action<UpdaterResult> onComplete)
        {
            Progress = 0f;

            UpdaterResult result = new UpdaterResult();

            Progress = 1f;

            result.Success = true;
            result.Progress = Progress;

            // The callback fires before the single yield, so a caller driving MoveNext sees the
            // result on the first step.
            onComplete?.Invoke(result);

            yield return null;
        }
    }
}
