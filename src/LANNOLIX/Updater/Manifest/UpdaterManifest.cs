/*
 * Shape of the manifest JSON: assets that each have a URL and an MD5 string, plus a dictionary of
 * release-note strings.
 */
using System.Collections.Generic;

namespace LANNOLIX.Updater.Manifest
{
    public class UpdaterManifest
    {
        public class AssetInfo
        {
            public string Url;
            public string MD5;
        }

        public AssetInfo CompressedArtifact;
        public List<AssetInfo> BackgroundImages;
        public Dictionary<string, string> ReleaseNotes;
    }
}
