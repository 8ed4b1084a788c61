// The start: what the Unity player would do. It registers the scenes, loads Boot and runs the
// player loop until the launcher quits.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            SceneManager.RegisterScene("Boot", () => Scenes.Boot());
            SceneManager.RegisterScene("Main", () => Scenes.Main());
            SceneManager.LoadScene("Boot");
            Player.Run();
        }
    }
}
