/*
 * Singleton component that owns an InsightsAPI client; it posts a startup event when Initialize
 * runs and a quit event when the application quits. A second instance destroys only its own
 * component in Awake. Only the registered instance disposes the client and clears Instance in
 * OnDestroy.
 */
using System.Collections;
using LANNOLIX.NewRelic;
using UnityEngine;

namespace LANNOLIX.Updater.NewRelic
{
    public class NewRelicManager : MonoBehaviour
    {
        public static NewRelicManager Instance { get; private set; }

        public bool IsInitialized { get; private set; }

        public InsightsAPI API { get; private set; }

        [SerializeField]
        private string InsightsKey = string.Empty;

        [SerializeField]
        private string InsightsUri = string.Empty;

        private void Awake()
        {
            if (Instance != null)
            {
                DestroyImmediate(this);

                return;
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                API?.Dispose();
                API = null;

                Instance = null;
            }
        }

        private void OnApplicationQuit()
        {
            // Nothing is posted if Initialize never created the client.
            API?.Post(InsightsEvent.GetSESEvent("PatcherQuit"));
        }

        public IEnumerator Initialize()
        {
            // Once initialization has completed, further calls return at once without creating
            // another client.
            if (IsInitialized)
            {
                yield break;
            }

            API = new InsightsAPI(InsightsKey, InsightsUri);

            yield return API.PostYield(InsightsEvent.GetSESEvent("PatcherStartup"));

            IsInitialized = true;
        }
    }
}
