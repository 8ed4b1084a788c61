using UnityEngine;

namespace LANNOLIX.Coroutines
{
    /// <summary>
    /// Runs routines that outlive their caller, on an object kept across scene loads and made when
    /// first needed.
    /// </summary>
    public class AnywhereCoroutine : MonoBehaviour
    {
        private static AnywhereCoroutine instance;

        public static AnywhereCoroutine Instance
        {
            get
            {
                if (!instance)
                {
                    GameObject runner = new GameObject("AnywhereCoroutine");
                    DontDestroyOnLoad(runner);
                    instance = runner.AddComponent<AnywhereCoroutine>();
                }
                return instance;
            }
        }

        public MonoBehaviour unmanaged => this;
    }
}
