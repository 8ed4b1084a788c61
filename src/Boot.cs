/*
 * Runs the patcher's startup as a coroutine, one step after another. It builds the configuration
 * from the serialized PC standalone asset and lets command-line switches override its fields. It
 * then initializes analytics and quits if the manifest URL or install path is missing. Otherwise
 * it loads localization and fonts, creates and initializes the updater, and loads the configured
 * scene.
 */
using System.Collections;
using LANNOLIX.Coroutines;
using LANNOLIX.Localization;
using LANNOLIX.NewRelic;
using LANNOLIX.Updater;
using LANNOLIX.Updater.Configuration;
using LANNOLIX.Updater.NewRelic;
using LANNOLIX.Updater.Utility;
using UnityEngine;
using UnityEngine.SceneManagement;
using LANNOLIX.Collections;

public class Boot : MonoBehaviour
{
    [SerializeField]
    private string sceneToLoadWhenDone = "Main";

    [SerializeField]
    private ScriptableConfigurationData macConfigurationStandalone;

    [SerializeField]
    private ScriptableConfigurationData macConfigurationEditor;

    [SerializeField]
    private ScriptableConfigurationData pcConfigurationStandalone;

    [SerializeField]
    private ScriptableConfigurationData pcConfigurationEditor;

    private ConfigurationData configData;


    private IEnumerator Start()
    {
        // Must run first, because every later step reads configData.
        InitConfigData();

        // Analytics is started before validation so the failure branch below can post its event
        // through an initialized manager.
        yield return InitAnalytics();

        // The updater needs both values: its first task downloads from the manifest URL, and its
        // last task installs into the install path.
        if(string.IsNullOrEmpty(configData.ManifestUrl) || string.IsNullOrEmpty(configData.InstallPath))
        {
            Debug.LogError("Invalid configuration data. Abort");
            // The event post is awaited before quitting so it can finish. Application.Quit is
            // ignored in the editor, so yield break is what actually stops the sequence there.
            yield return NewRelicManager.Instance.API.PostYield(InsightsEvent.GetSESEvent("PatcherBootFailure"));
            Application.Quit();
            yield break;
        }

        yield return InitLocalization();

        yield return InitUpdater();

        // Reached only after every earlier step has finished; the updater is initialized but no
        // update has been applied yet.
        SceneManager.LoadScene(sceneToLoadWhenDone);
    }

    /// <summary>
    /// A switch that is present replaces the field even when it has no value, because
    /// CommandLineArgs then returns an empty string. For example, a bare "--manifestUrl" sets
    /// ManifestUrl to "", and Start then fails validation.
    /// </summary>
    private void InitConfigData()
    {
        this.configData = this.pcConfigurationStandalone.ConfigData;

        if (CommandLineArgs.TryGet("--locale", out string locale))
        {
            this.configData.Locale = locale;
        }

        if (CommandLineArgs.TryGet("--manifestUrl", out string manifestUrl))
        {
            this.configData.ManifestUrl = manifestUrl;
        }

        if (CommandLineArgs.TryGet("--supportUrl", out string supportUrl))
        {
            this.configData.SupportUrl = supportUrl;
        }

        if (CommandLineArgs.TryGet("--installPath", out string installPath))
        {
            this.configData.InstallPath = installPath;
        }

        if (CommandLineArgs.TryGet("--ignorePath", out string ignorePath))
        {
            this.configData.IgnorePath = ignorePath;
        }

        // Cleanup changes only when the value parses, case-insensitively, as a CleanupOptions
        // value; otherwise the configured value is kept.
        if (CommandLineArgs.TryGet("--cleanup", out string cleanup) && System.Enum.TryParse(cleanup, true, out CleanupOptions cleanupOption))
        {
            this.configData.Cleanup = cleanupOption;
        }
    }

    private IEnumerator InitAnalytics()
    {
        yield return NewRelicManager.Instance.Initialize();
    }

    private IEnumerator InitLocalization()
    {
        //Change language
        if (!string.IsNullOrEmpty(configData.Locale))
            LocalizationManager.Instance.localizationSettings.ChangeLanguage(configData.Locale);

        // Getting required fonts.
        FontDict requiredFonts = null;
        // With no font map, or no entry for the "fonts" substitution language, requiredFonts ends
        // up null and is replaced by an empty FontDict below, so LoadLanguage never receives null.
        if (LocalizationManager.Instance.fontMap)
        {
            requiredFonts = LocalizationManager.Instance.fontMap.fontTable.TryGetValue(LocalizationManager.Instance.GetSubstitutionLanguage("fonts"), out requiredFonts) ? requiredFonts : null;
        }

        if (requiredFonts == null)
        {
            requiredFonts = new FontDict();
        }

        // Loading all font bundles and localization lang file.
        yield return LocalizationManager.Instance.LoadLanguage(
            new LoadLanguageOptions()
            {
                resourcesPath = "Localization/"
            },
            new LoadFontsOptions()
            {
                resourcesPath = "Fonts & Materials/",
                fontBundleNamesForFontIDs = requiredFonts
            });
    }

    /// <summary>
    /// CreateInstance reuses an existing instance, and Initialize only logs an error on a second
    /// call. The final yield just waits one frame.
    /// </summary>
    private IEnumerator InitUpdater()
    {
        // Create the updater instance.
        Updater.CreateInstance();
        Updater.Instance.Initialize(configData);

        yield return null;
    }
}
