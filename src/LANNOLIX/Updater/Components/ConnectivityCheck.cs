/*
 * Periodically asks NetworkHandler to test the internet connection and shows the warning object
 * while it reports no connection. The countdown starts at zero, so the first check begins on the
 * first Update. While a check runs, the countdown stays negative, so a new check cannot start. It
 * is reset to connectivityCheckFrequency seconds only after the running check finishes.
 */
using System.Collections;
using UnityEngine;

using LANNOLIX.NetworkSystem;

namespace LANNOLIX.Updater.Components
{
    public class ConnectivityCheck : MonoBehaviour
    {
        [SerializeField]
        [Min(1)]
        private float connectivityCheckFrequency = 5f;

        [SerializeField]
        private GameObject connectivityWarning;

        private float timeUntilNextConnectivityCheck;

        private void Update()
        {
            if (timeUntilNextConnectivityCheck >= 0)
            {
                timeUntilNextConnectivityCheck -= Time.deltaTime;
                if (timeUntilNextConnectivityCheck < 0)
                {
                    StartCoroutine(CheckInternetConnection());
                }
            }
        }

        private IEnumerator CheckInternetConnection()
        {
            yield return NetworkHandler.instance.CheckInternetConnection();

            connectivityWarning.SetActive(!NetworkHandler.instance.IsConnectedToInternet());

            timeUntilNextConnectivityCheck = connectivityCheckFrequency;
        }
    }
}
