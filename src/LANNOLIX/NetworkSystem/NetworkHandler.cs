using System.Collections;
using UnityEngine.Networking;

namespace LANNOLIX.NetworkSystem
{
    /// <summary>
    /// Tells whether the check URL could be reached at the last check.
    /// </summary>
    public class NetworkHandler
    {
        public static NetworkHandler instance { get; } = new NetworkHandler();

        /// <summary>
        /// The address requested by each check.
        /// </summary>
        public string connectivityCheckUrl;

        private bool isConnected;

        public IEnumerator CheckInternetConnection()
        {
            using (UnityWebRequest request = UnityWebRequest.Get(connectivityCheckUrl))
            {
                yield return request.SendWebRequest();

                isConnected = !request.isNetworkError;
            }
        }

        public bool IsConnectedToInternet()
        {
            return isConnected;
        }
    }
}
