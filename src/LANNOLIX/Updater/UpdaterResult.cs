/*
 * Outcome of a task or a full update: the success flag, progress from 0 to 1, and an error on
 * failure.
 */
namespace LANNOLIX.Updater
{
    public class UpdaterResult
    {
        public bool Success;
        public float Progress;
        public UpdaterError Error;
    }
}
