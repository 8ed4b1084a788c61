/*
 * Error details attached to an UpdaterResult when an update step fails.
 */
namespace LANNOLIX.Updater
{
    public class UpdaterError
    {
        public string ErrorMessage;
        public string StackTrace;
    }
}
