/*
 * Tests what happens at startup in the engine harness. Loading the boot scene should report
 * startup to analytics, initialize the updater from the given manifest URL, resize the window and
 * open the main screen. The test then checks that localized texts format and fall back correctly
 * and that quitting posts a quit event. A second test loads a language that has no file and a font
 * bundle that does not exist, and expects the English strings to stay in place.
 */
using System;
using System.Linq;
using LANNOLIX.Localization;
using LANNOLIX.Updater.NewRelic;
using TMPro;
using UnityEngine;
using Xunit;

namespace Updater.Tests
{
    public class StartupTests : EngineTest
    {
        [Fact]
        public void BootReportsStartupLoadsLanguageCreatesUpdaterAndOpensMain()
        {
            Func<GameObject> main = LoadBoot(Url("manifest.json"), Root);

            Assert.True(StepUntil(() => main() != null));
            // The boot scene sets a fixed 713 by 525 window before the main screen appears.
            Assert.Equal((713, 525), (Screen.width, Screen.height));

            // Single fails unless exactly one post has arrived, so startup must send one event and
            // no more before main opens.
            UpdateServer.UpdateServer.ReceivedPost startup = Server.Posts.Single();
            Assert.Equal("[{\"eventType\":\"PatcherStartup\"}]", startup.Body);
            Assert.Equal("test-key", startup.InsertKey);
            Assert.True(LANNOLIX.Updater.Updater.Instance.IsInitialized);
            Assert.Equal(Url("manifest.json"), LANNOLIX.Updater.Updater.Instance.ConfigurationData.ManifestUrl);
            // Analytics survive the scene change.
            Assert.True(NewRelicManager.Instance && NewRelicManager.Instance.IsInitialized);

            LocText percentage = Find<LocText>(main(), "Percentage");
            // "50.0" goes into the status_percentage format, which gives "50.0%".
            percentage.SetTextByIDFormat("status_percentage", "50.0");
            Assert.Equal("50.0%", percentage.GetComponent<TMP_Text>().text);
            // An unknown ID is shown as the ID itself, not as an empty string.
            percentage.SetTextByID("no_such_text");
            Assert.Equal("no_such_text", percentage.GetComponent<TMP_Text>().text);

            Application.Quit();
            StepFrames(1);
            Assert.True(Player.HasQuit);
            Assert.Contains("[{\"eventType\":\"PatcherQuit\"}]", PostedEvents);
        }

        [Fact]
        public void LanguageWithoutFileIsLoggedAndKeepsTheTexts()
        {
            LocalizationManager manager = LocalizationManager.Instance;
            // MoveNext returning false shows that loading the current language with no font
            // entries finishes within a single step.
            Assert.False(manager.LoadLanguage(new LoadLanguageOptions() { resourcesPath = "Localization/" }, new LoadFontsOptions() { fontBundleNamesForFontIDs = new LANNOLIX.Collections.FontDict() }).MoveNext());
            // Logging is captured only after that first load, so the assertions below see messages
            // from the "xx" load and nothing earlier.
            System.IO.StringWriter log = Capture();
            manager.localizationSettings.ChangeLanguage("xx");
            try
            {
                manager.LoadLanguage(new LoadLanguageOptions() { resourcesPath = "Localization/" }, new LoadFontsOptions() { resourcesPath = "Fonts/", fontBundleNamesForFontIDs = new LANNOLIX.Collections.FontDict() { { "body", "missing" } } }).MoveNext();
            }
            finally
            {
                // The language goes back to "en" even if loading throws, so later tests still get
                // English strings.
                manager.localizationSettings.ChangeLanguage("en");
            }
            Assert.Contains("No language file for 'xx'", log.ToString());
            Assert.Contains("Font bundle 'missing'", log.ToString());
            // A failed load keeps the strings that were already loaded instead of clearing them.
            Assert.Equal("Ready to play!", manager.GetString("status_success"));
        }
    }
}
