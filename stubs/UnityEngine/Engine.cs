// Stand-in for the Unity engine: Debug, Screen, Resources, textures and sprites, Canvas, CanvasGroup,
// Animator and the clipboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TMPro;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine($"Warning: {message}");
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine($"Error: {message}");
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        /// <summary>There is no window: the size is recorded and printed.</summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            Console.WriteLine($"Resolution: {width}x{height} {fullscreenMode}");
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
        public string text => Encoding.UTF8.GetString(bytes);
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Width and height from the PNG header; data that is no PNG throws.</summary>
        internal static Texture2D FromPng(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature))
            {
                throw new ArgumentException("The data is not a PNG image.");
            }
            return new Texture2D(ReadBigEndian(data, 16), ReadBigEndian(data, 20));
        }

        private static int ReadBigEndian(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite() { rect = rect, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Loads from Resources/ beside the running program, the path without its extension:
        /// TextAsset from any file, Texture2D and Sprite from a PNG, TMP_FontAsset from a font file.
        /// Missing gives null.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, "Resources", path));
            string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*") : new string[0];
            if (files.Length == 0)
            {
                return null;
            }
            byte[] data = File.ReadAllBytes(files[0]);
            Object loaded = null;
            if (typeof(T) == typeof(TextAsset))
            {
                loaded = new TextAsset() { bytes = data };
            }
            else if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Sprite))
            {
                Texture2D texture = Texture2D.FromPng(data);
                loaded = typeof(T) == typeof(Texture2D) ? texture : Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            }
            else if (typeof(T) == typeof(TMP_FontAsset))
            {
                loaded = new TMP_FontAsset();
            }
            if (loaded != null)
            {
                loaded.name = Path.GetFileName(path);
            }
            return loaded as T;
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;
        [SerializeField]
        private bool m_BlocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, int> integers = new Dictionary<string, int>();

        public void SetInteger(string name, int value)
        {
            integers[name] = value;
        }

        public int GetInteger(string name)
        {
            return integers.TryGetValue(name, out int value) ? value : 0;
        }
    }

    public static class GUIUtility
    {
        /// <summary>The stand-in's clipboard lives in the process.</summary>
        public static string systemCopyBuffer { get; set; }
    }

    public class TextEditor
    {
        private string selection;

        public string text { get; set; }

        public void SelectAll()
        {
            selection = text;
        }

        public void Copy()
        {
            if (!string.IsNullOrEmpty(selection))
            {
                GUIUtility.systemCopyBuffer = selection;
            }
        }
    }
}
