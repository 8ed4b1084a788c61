/*
 * Runs the updater's ApplyUpdate coroutine directly against the test server. Each test builds an
 * updater for the game folder under the test root, with a "logs" ignore path and its own locale.
 * Its status, release-note and background-texture events are collected into lists. Apply hosts the
 * coroutine on a new GameObject and steps frames until the callback returns a result. The tests
 * cover a full install, a corrupted archive that fails and then resumes on retry, and a manifest
 * host that never answers.
 */
using System.Collections.Generic;
using System.IO;
using LANNOLIX.Updater;
using LANNOLIX.Updater.Configuration;
using UnityEngine;
using Xunit;
using UpdaterClass = LANNOLIX.Updater.Updater;

namespace Updater.Tests
{
    public class UpdateTests : EngineTest
    {
        private readonly string installPath;
        /// <summary>
        /// This is the scratch folder the tests expect the updater to keep after a failed download
        /// and remove after a successful install.
        /// </summary>
        private readonly string tempFolder = Path.Combine(Application.temporaryCachePath, "TEMP_" + Application.productName);
        private readonly List<UpdaterClass.Status> statuses = new List<UpdaterClass.Status>();
        private readonly List<ReleaseNotes> notes = new List<ReleaseNotes>();
        private readonly List<Texture> textures = new List<Texture>();

        public UpdateTests()
        {
            // Root comes from the base class as an instance member, so it cannot be read in a
            // field initializer and is read here instead.
            installPath = Path.Combine(Root, "game");
        }

        private UpdaterClass CreateUpdater(string manifestUrl, string locale)
        {
            UpdaterClass updater = UpdaterClass.CreateInstance();
            updater.Initialize(new ConfigurationData() { ManifestUrl = manifestUrl, InstallPath = installPath, Locale = locale, IgnorePath = "logs" });
            updater.OnStatusChanged += statuses.Add;
            updater.OnReleaseNotesAvailable += notes.Add;
            updater.OnBackgroundTextureAvailable += textures.Add;
            return updater;
        }

        private UpdaterResult Apply(UpdaterClass updater)
        {
            UpdaterResult result = null;
            // A coroutine needs a MonoBehaviour to run on, so a throwaway Host object is created
            // for each call.
            new GameObject("Host").AddComponent<Host>().StartCoroutine(updater.ApplyUpdate(r => result = r));
            Assert.True(StepUntil(() => result != null));
            return result;
        }

        [Fact]
        public void FullRunInstallsTheArchiveWithNotesAndArt()
        {
            UpdaterClass updater = CreateUpdater(Url("manifest.json"), "fr");

            UpdaterResult result = Apply(updater);

            Assert.True(result.Success, result.Error?.ErrorMessage);
            Assert.Equal(1f, result.Progress);
            Assert.Equal(1f, updater.Progress);
            Assert.False(updater.IsUpdatePending);
            Assert.Equal("Nouveau", Assert.Single(notes).Notes[0].Header);
            // Two background textures arrive in order, 8 and then 10 pixels wide.
            Assert.Equal(new[] { 8, 10 }, textures.ConvertAll(t => t.width));
            Assert.Equal(new[]
            {
                UpdaterClass.Status.RetrievingManifest, UpdaterClass.Status.ReleaseNotes, UpdaterClass.Status.RetrievingBackground,
                UpdaterClass.Status.Downloading, UpdaterClass.Status.Extracting, UpdaterClass.Status.GrantingPermissions,
                UpdaterClass.Status.Applying, UpdaterClass.Status.Idle,
            }, statuses);
            Assert.Equal("Level one\n", File.ReadAllText(Path.Combine(installPath, "data", "level1.txt")));
            Assert.True(File.Exists(Path.Combine(installPath, "game.sh")));
            Assert.False(Directory.Exists(Path.Combine(installPath, "logs")));
            Assert.False(Directory.Exists(tempFolder));
        }

        [Fact]
        public void WrongArchiveFailsAfterThreeAttemptsAndRetryResumesAtTheDownload()
        {
            string archive = Path.Combine(Server.Root, "game.zip");
            byte[] good = File.ReadAllBytes(archive);
            // A three-byte archive cannot match the manifest's hash, so every download attempt
            // fails the check.
            File.WriteAllBytes(archive, new byte[] { 1, 2, 3 });
            UpdaterClass updater = CreateUpdater(Url("manifest.json"), "");
            Directory.CreateDirectory(tempFolder);
            StringWriter log = Capture();

            UpdaterResult failed = Apply(updater);

            Assert.False(failed.Success);
            Assert.Contains("Hash mismatch", failed.Error.ErrorMessage);
            Assert.Contains("Attempt 3/3", log.ToString());
            Assert.DoesNotContain("Attempt 4/", log.ToString());
            // Failing at the download leaves progress at 0.2, compared here to four decimal
            // places.
            Assert.Equal(0.2f, failed.Progress, 4);
            Assert.True(updater.IsUpdatePending);
            // The folder was created before the run, and it is still there after the failure,
            // which leaves the update pending.
            Assert.True(Directory.Exists(tempFolder));
            // An empty locale gives the English header "New".
            Assert.Equal("New", Assert.Single(notes).Notes[0].Header);

            File.WriteAllBytes(archive, good);
            // With the manifest deleted, the retry can only succeed if it skips fetching the
            // manifest and starts straight at the download, as the first recorded status confirms.
            File.Delete(Path.Combine(Server.Root, "manifest.json"));
            statuses.Clear();

            UpdaterResult retried = Apply(updater);

            Assert.True(retried.Success, retried.Error?.ErrorMessage);
            Assert.Equal(UpdaterClass.Status.Downloading, statuses[0]);
            Assert.True(File.Exists(Path.Combine(installPath, "game.sh")));
            Assert.False(Directory.Exists(tempFolder));
        }

        [Fact]
        public void ManifestWhereNothingListensFailsAtTheStart()
        {
            // Nothing listens on port 1, so the run fails before any progress is made and the
            // update stays pending.
            UpdaterClass updater = CreateUpdater("http://127.0.0.1:1/manifest.json", "");

            UpdaterResult result = Apply(updater);

            Assert.False(result.Success);
            Assert.Equal(0f, result.Progress);
            Assert.Contains("(1)", result.Error.ErrorMessage);
            Assert.True(updater.IsUpdatePending);
        }
    }
}
