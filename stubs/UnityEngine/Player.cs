// Stand-in for the Unity engine: the player loop (stand-in API: Step, Run, Reset), the messages it
// sends, coroutines, scenes, Time and Application.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Drives a simulated game loop. Each Step dequeues input lines as button clicks, then sends
    /// Start and Update, resumes coroutines, rebuilds dirty graphics, and finally applies a pending
    /// scene load or quit. Messages are looked up by reflection and cached per type and name. Step
    /// never sends FixedUpdate or LateUpdate, which Unity sends every frame.
    /// </summary>
    public static class Player
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly ConcurrentQueue<string> input = new ConcurrentQueue<string>();
        internal static bool building;
        internal static int frame;
        private static bool inFrame;
        private static bool quitRequested;
        private static string pendingScene;

        public static bool HasQuit { get; private set; }

        /// <summary>Runs one frame: input, Start, Update, coroutines, mesh rebuilds, then a pending scene load or quit.</summary>
        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            inFrame = true;
            while (input.TryDequeue(out string line))
            {
                Click(line);
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
            {
                if (IsLive(behaviour))
                {
                    behaviour.started = true;
                    if (Send(behaviour, "Start") is IEnumerator routine)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.started))
            {
                if (IsLive(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (Coroutine routine in routines.ToArray())
            {
                routine.Resume();
            }
            foreach (Graphic graphic in Behaviours().OfType<Graphic>())
            {
                graphic.RebuildIfDirty();
            }
            inFrame = false;
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                LoadScene(scene);
            }
            if (quitRequested)
            {
                Quit();
            }
        }

        /// <summary>
        /// Steps with real frame times until Application.Quit. A line on standard input naming an
        /// active, interactable Button clicks it; "quit" quits.
        /// </summary>
        public static void Run()
        {
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    input.Enqueue(line.Trim());
                }
            });
            reader.IsBackground = true;
            reader.Start();
            Stopwatch watch = Stopwatch.StartNew();
            double last = 0.0;
            while (!HasQuit)
            {
                Thread.Sleep(16);
                double now = watch.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
            }
        }

        /// <summary>Forgets every object, routine, scene and pending request, for tests.</summary>
        public static void Reset()
        {
            foreach (GameObject gameObject in objects)
            {
                gameObject.destroyed = true;
                gameObject.components.ForEach(component => component.destroyed = true);
            }
            objects.Clear();
            routines.Clear();
            scenes.Clear();
            input.Clear();
            building = inFrame = quitRequested = HasQuit = false;
            pendingScene = null;
            Time.time = Time.deltaTime = 0f;
        }

        internal static void Click(string line)
        {
            if (line == "quit")
            {
                Application.Quit();
                return;
            }
            Button button = Behaviours().OfType<Button>().FirstOrDefault(b => b.name == line && IsLive(b) && b.interactable);
            if (button != null)
            {
                button.onClick.Invoke();
            }
            else if (line.Length > 0)
            {
                Console.WriteLine($"No active, interactable button named '{line}' can be clicked.");
            }
        }

        internal static void RequestQuit()
        {
            quitRequested = true;
        }

        private static void Quit()
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(IsLive))
            {
                Send(behaviour, "OnApplicationQuit");
            }
            foreach (GameObject gameObject in objects.ToArray())
            {
                DestroyObject(gameObject);
            }
            HasQuit = true;
        }

        internal static void RequestScene(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                // Unity logs this message as an error and does not throw when the scene is
                // unknown; this stub throws an ArgumentException to the caller.
                throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
            }
            if (inFrame)
            {
                pendingScene = name;
            }
            else
            {
                // Outside Step the scene is torn down and built immediately, before LoadScene
                // returns; Unity's synchronous LoadScene finishes only in the next frame.
                LoadScene(name);
            }
        }

        private static void LoadScene(string name)
        {
            foreach (GameObject gameObject in objects.ToArray())
            {
                if (gameObject.transform.parent == null && !gameObject.keepOnLoad)
                {
                    DestroyObject(gameObject);
                }
            }
            building = true;
            try
            {
                scenes[name]();
            }
            finally
            {
                building = false;
            }
            foreach (GameObject gameObject in objects.ToArray())
            {
                Awaken(gameObject);
            }
        }

        /// <summary>Sends Awake to the behaviours of an object active in the hierarchy, and its children's.</summary>
        internal static void Awaken(GameObject gameObject)
        {
            if (building || !gameObject || !gameObject.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!behaviour.awoken && gameObject.activeInHierarchy)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
            }
            foreach (Transform child in gameObject.transform)
            {
                Awaken(child.gameObject);
            }
        }

        internal static void DestroyObject(GameObject gameObject)
        {
            if (!gameObject)
            {
                return;
            }
            foreach (Transform child in gameObject.transform)
            {
                DestroyObject(child.gameObject);
            }
            foreach (Component component in gameObject.components.ToArray())
            {
                DestroyComponent(component);
            }
            gameObject.destroyed = true;
            gameObject.transform.parent?.children.Remove(gameObject.transform);
            objects.Remove(gameObject);
        }

        internal static void DestroyComponent(Component component)
        {
            if (!component)
            {
                return;
            }
            if (component is MonoBehaviour behaviour && behaviour.awoken)
            {
                Send(behaviour, "OnDestroy");
            }
            component.destroyed = true;
            component.gameObject.components.Remove(component);
            routines.RemoveAll(routine => routine.owner == component);
        }

        internal static void StopInactiveRoutines()
        {
            routines.RemoveAll(routine => !IsLive(routine.owner));
        }

        internal static void SendToAwoken(GameObject gameObject, string message)
        {
            foreach (MonoBehaviour behaviour in gameObject.components.OfType<MonoBehaviour>().ToArray())
            {
                if (behaviour.awoken)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static bool IsLive(MonoBehaviour behaviour)
        {
            return behaviour && behaviour.awoken && behaviour.gameObject.activeInHierarchy;
        }

        private static MonoBehaviour[] Behaviours()
        {
            return objects.ToArray().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
        }

        /// <summary>Calls a message method found by name on the most derived type, private or not.</summary>
        private static object Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type current = type; method == null && current != typeof(MonoBehaviour); current = current.BaseType)
                {
                    method = current.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(type, message)] = method;
            }
            try
            {
                return method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogError(ex.InnerException);
                return null;
            }
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type current = type; current != null && current != typeof(Object); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // This picks up every public instance field, including readonly ones and ones
                    // marked [NonSerialized], which Unity's serializer skips.
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                    {
                        yield return field;
                    }
                }
            }
        }

        /// <summary>Gives null serialized lists, arrays and [Serializable] classes an empty instance, as Unity's loader does.</summary>
        internal static void InitSerializedFields(object target)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                Type type = field.FieldType;
                if (field.GetValue(target) != null || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                {
                    continue;
                }
                if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if ((type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) || (type.IsClass && !type.IsAbstract && type.IsSerializable))
                {
                    field.SetValue(target, Activator.CreateInstance(type, true));
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool done;
        private volatile float progressValue;

        public bool isDone { get => done; internal set => done = value; }
        public float progress { get => progressValue; internal set => progressValue = value; }
    }

    /// <summary>
    /// Runs at once up to its first yield. null waits a frame, an IEnumerator runs nested at once, a
    /// Coroutine or AsyncOperation is waited for, WaitForSeconds waits on game time.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private int yieldFrame;
        private float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Resume()
        {
            bool ready = waitingOn switch
            {
                Coroutine other => other.done,
                AsyncOperation operation => operation.isDone,
                WaitForSeconds _ => Time.time >= resumeAt,
                _ => true,
            };
            if (!done && ready && Player.frame > yieldFrame)
            {
                Advance();
            }
        }

        internal void Advance()
        {
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        continue;
                    }
                    object yielded = top.Current;
                    if (yielded is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    if (yielded is Coroutine other && other.done)
                    {
                        continue;
                    }
                    waitingOn = yielded;
                    yieldFrame = Player.frame;
                    resumeAt = yielded is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                    return;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
            Stop();
        }

        internal void Stop()
        {
            done = true;
            Player.routines.Remove(this);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Unity averages recent frame times here; this stub returns the last frame's deltaTime
        /// unchanged.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float time { get; internal set; }
    }

    public static class Application
    {
        private static Assembly Entry => Assembly.GetEntryAssembly() ?? typeof(Application).Assembly;

        /// <summary>
        /// The name comes from the entry assembly, or from this assembly when there is none; Unity
        /// returns the product name from its player settings.
        /// </summary>
        public static string productName => Entry.GetName().Name;

        public static string version => Entry.GetName().Version.ToString(3);

        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), productName);

        /// <summary>At the end of the frame: OnApplicationQuit on every behaviour, then everything is destroyed.</summary>
        public static void Quit()
        {
            Player.RequestQuit();
        }

        /// <summary>The browser is outside the stand-in: the URL is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine($"OpenURL: {url}");
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Stand-in API: the host registers the builder that makes a scene's objects.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            Player.scenes[name] = builder;
        }

        /// <summary>At the end of the frame when called inside one; an unknown name throws.</summary>
        public static void LoadScene(string sceneName)
        {
            Player.RequestScene(sceneName);
        }
    }
}
