using Launcher;
using LANNOLIX.Updater.Components;
using LANNOLIX.Updater.NewRelic;
using LANNOLIX.NetworkSystem;
using UnityEngine;
using Xunit;

namespace Updater.Tests
{
    public class AnalyticsTests : EngineTest
    {
        [Fact]
        public void PostWhereNothingListensIsLoggedAndNotThrown()
        {
            System.IO.StringWriter log = Capture();
            NewRelicManager manager = new GameObject("NewRelic").AddComponent<NewRelicManager>();
            // Nothing listens on port 1 of the loopback, so the post fails. The manager must still
            // finish initializing and log the failure rather than throw.
            Scenes.Set(manager, "InsightsUri", "http://127.0.0.1:1/events");

            manager.StartCoroutine(manager.Initialize());

            Assert.True(StepUntil(() => manager.IsInitialized));
            Assert.Contains("Insights post to 'http://127.0.0.1:1/events' failed", log.ToString());
        }

        [Fact]
        public void ConnectivityWarningFollowsTheCheckUrl()
        {
            GameObject warning = new GameObject("Warning");
            warning.SetActive(false);
            Scenes.Set(new GameObject("Connectivity").AddComponent<ConnectivityCheck>(), "connectivityWarning", warning);

            // An unreachable URL must raise the warning. Switching to the stub server's URL must
            // then clear it.
            NetworkHandler.instance.connectivityCheckUrl = "http://127.0.0.1:1/";
            Assert.True(StepUntil(() => warning.activeSelf, 0.5f));

            NetworkHandler.instance.connectivityCheckUrl = Server.BaseUrl;
            Assert.True(StepUntil(() => !warning.activeSelf, 0.5f));
        }
    }
}
