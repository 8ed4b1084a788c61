/*
 * Drives the updater end to end through the built launcher process and the boot scene. Launch
 * starts the launcher under dotnet with the test server's event and connectivity addresses and
 * copies every stdout and stderr line into a shared builder. WaitFor polls that builder until a
 * given text shows up. The process tests steer the launcher by typing "Play" on its input and then
 * check the installed files. EventTypes reads the type of each event posted to the server, in
 * arrival order, so the tests can compare whole event sequences.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using LANNOLIX.Updater.Components;
using LANNOLIX.Updater.NewRelic;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Updater.Tests
{
    public class LauncherTests : EngineTest
    {
        /// <summary>Runs the built launcher with the server's settings; returns once it has exited or printed the text.</summary>
        private Process Launch(StringBuilder output, params string[] args)
        {
            // Standard input is redirected so a test can type "Play" to the running launcher;
            // output and error are redirected so they can be read asynchronously below.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Launcher.dll"));
            args.ToList().ForEach(start.ArgumentList.Add);
            // The launcher reads both addresses from its environment, which points its analytics
            // posts and its connectivity check at the in-process test server.
            start.Environment["INSIGHTS_URI"] = Url("events");
            start.Environment["CONNECTIVITY_URL"] = Server.BaseUrl;
            Process launcher = Process.Start(start);
            // These handlers run on thread-pool threads while WaitFor reads the same builder, so
            // every append and every read locks on it.
            launcher.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
            launcher.ErrorDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
            launcher.BeginOutputReadLine();
            launcher.BeginErrorReadLine();
            return launcher;
        }

        /// <summary>
        /// Checks roughly every 50 ms for up to 60 seconds and returns false on timeout, so callers
        /// can pass the captured output as the assertion message.
        /// </summary>
        private static bool WaitFor(StringBuilder output, string text)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                lock (output)
                {
                    if (output.ToString().Contains(text))
                    {
                        return true;
                    }
                }
                System.Threading.Thread.Sleep(50);
            }
            return false;
        }

        /// <summary>
        /// Each posted body is a JSON array, and only its first element's eventType is read, so a
        /// body carrying several events counts as one entry.
        /// </summary>
        private string[] EventTypes => PostedEvents.Select(body => (string)JArray.Parse(body)[0]["eventType"]).ToArray();

        [Fact]
        public void LauncherInstallsTheUpdateAndPlayStartsTheGame()
        {
            string game = Path.Combine(Root, "game");
            StringBuilder output = new StringBuilder();
            using Process launcher = Launch(output, "--manifestUrl", Url("manifest.json"), "--installPath", game, "--ignorePath", "logs", "--launchAppAt", Path.Combine(game, "game.sh"), "--launchAppWithArgs", "hello", "--locale", "fr");

            // With --locale fr both the status text and the release-note header come out in
            // French, which confirms the manifest and notes were fetched before Play is pressed.
            Assert.True(WaitFor(output, "[Status] Prêt à jouer !"), output.ToString());
            Assert.True(WaitFor(output, "[Header] Nouveau"), output.ToString());
            Assert.True(WaitFor(output, "Setting image for language: fr via resource: 'Images/logo'"), output.ToString());
            // Writing "Play" is what makes the launcher start game.sh with "hello" and then exit
            // with code 0.
            launcher.StandardInput.WriteLine("Play");

            Assert.True(launcher.WaitForExit(60000));
            Assert.Equal(0, launcher.ExitCode);
            Assert.True(WaitFor(output, "game.sh started with: hello"), output.ToString());
            Assert.True(File.Exists(Path.Combine(game, "data", "settings.json")));
            // With --ignorePath logs the install run leaves no logs folder under the game
            // directory.
            Assert.False(Directory.Exists(Path.Combine(game, "logs")));
            Assert.Equal(new[] { "PatcherStartup", "PatcherSuccess", "PatcherQuit" }, EventTypes);
        }

        [Fact]
        public void LauncherWithoutManifestUrlReportsBootFailureAndQuits()
        {
            StringBuilder output = new StringBuilder();
            using Process launcher = Launch(output, "--installPath", Root);

            Assert.True(launcher.WaitForExit(60000));
            Assert.Equal(new[] { "PatcherStartup", "PatcherBootFailure", "PatcherQuit" }, EventTypes);
        }

        [Fact]
        public void FailedUpdateShowsTheErrorAndOffersRetrySupportAndPlay()
        {
            // Port 1 on the loopback address has nothing listening, so the manifest request fails
            // at once and the error popup opens.
            Func<GameObject> main = LoadBoot("http://127.0.0.1:1/manifest.json", Root, "https://support.example/help");
            // The two events counted here are the startup event and the failure event checked
            // further down.
            Assert.True(StepUntil(() => main() != null && Find(main(), "ErrorPopup").activeSelf && PostedEvents.Length == 2));
            StringWriter log = Capture();

            Assert.Equal("Something went wrong", Find<TMP_Text>(main(), "Title").text);
            Assert.Equal("The update could not be completed. Check your connection and press Retry.", Find<TMP_Text>(main(), "Message").text);
            Assert.Equal("The update failed.", Find<TMP_Text>(main(), "Status").text);
            // The meter's "State" parameter is -1 while the failed state is shown.
            Assert.Equal(-1, Find<Animator>(main(), "Meter").GetInteger("State"));
            Button retry = Find<Button>(main(), "Retry");
            Assert.True(retry.interactable);
            Assert.False(Find<Button>(main(), "Play").interactable);
            JObject failure = (JObject)JArray.Parse(PostedEvents[1])[0];
            Assert.Equal("PatcherFailure", (string)failure["eventType"]);
            Assert.Equal(0f, (float)failure["progress"]);
            Assert.Contains("(1)", (string)failure["message"]);
            Assert.True(failure.ContainsKey("stacktrace"));

            retry.onClick.Invoke();
            // The popup is hidden as soon as Retry is clicked, before any frame is stepped; the
            // second failure then opens it again and brings the count to four events.
            Assert.False(Find(main(), "ErrorPopup").activeSelf);
            Assert.True(StepUntil(() => Find(main(), "ErrorPopup").activeSelf && PostedEvents.Length == 4));
            // Posts sent in the same few frames may arrive in either order.
            Assert.Equal(new[] { "PatcherFailure", "PatcherRetry" }, EventTypes.Skip(2).Order());

            Find<Button>(main(), "Support").onClick.Invoke();
            Find<Button>(main(), "Play").onClick.Invoke();
            // Pressing Play after a failure posts PatcherException, not a normal launch event, and
            // the player keeps running, as the check that it has not quit confirms.
            Assert.True(StepUntil(() => PostedEvents.Length == 6));
            Assert.Equal(new[] { "PatcherException", "PatcherSupport" }, EventTypes.Skip(4).Order());
            Assert.Contains("OpenURL: https://support.example/help", log.ToString());
            Assert.False(Player.HasQuit);
        }
    }
}
