using UnityEngine;

namespace LANNOLIX.Build
{
    public class GameVersionInfo
    {
        public static GameVersionInfo instance { get; } = new GameVersionInfo();

        /// <summary>
        /// The application's version, as shown to the user.
        /// </summary>
        public string appDisplayVersion => Application.version;
    }
}
