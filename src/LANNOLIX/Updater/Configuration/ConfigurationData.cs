/*
 * Serializable settings record that Unity edits inline inside a ScriptableConfigurationData asset,
 * which is created from the Assets menu under ScriptableObjects/Configuration.
 */
using System;
using UnityEngine;

namespace LANNOLIX.Updater.Configuration
{
    [Serializable]
    public class ConfigurationData
    {
        public string Locale;
        public string ManifestUrl;
        public string SupportUrl;
        public string InstallPath;
        public string IgnorePath;
        public CleanupOptions Cleanup;
    }

    [CreateAssetMenu(fileName = "Config", menuName = "ScriptableObjects/Configuration", order = 1)]
    public class ScriptableConfigurationData : ScriptableObject
    {
        public ConfigurationData ConfigData;
    }
}
