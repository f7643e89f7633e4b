// Stand-in for the Unity engine's platform services: Debug (console), Application, PlayerPrefs (a file under
// persistentDataPath), Input (keys pressed with the host's `key` command), Time, Screen, Mathf, Random and the
// small value types the scripts use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Host.Output.WriteLine(message);
        public static void LogWarning(object message) => Host.Output.WriteLine("Warning: " + message);
        public static void LogError(object message) => Host.Output.WriteLine("Error: " + message);
        internal static void LogException(Exception e) => Host.Output.WriteLine($"{e.GetType().Name}: {e.Message}\n{e.StackTrace}");
    }

    public static class Application
    {
        /// <summary>
        /// Fixed here, whereas Unity returns the version set in the project.
        /// </summary>
        public static string version => "1.0";
        public static void Quit() => Host.quit = true;
        public static string streamingAssetsPath => Path.GetFullPath(Path.Combine("Assets", "StreamingAssets")); // as in the editor: the project's folder

        public static string persistentDataPath
        {
            get
            {
                // Unity builds this path from the project's company and product names and reads no
                // environment variable. Here the names are fixed, and UNITY_PERSISTENT_DATA_PATH
                // can replace the folder.
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "DefaultCompany", "Program");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    // Keys and values kept in persistentDataPath/PlayerPrefs.txt, one "key<TAB>i|s<TAB>value" a line.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string file;

        static Dictionary<string, object> Prefs
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (prefs != null && file == path) return prefs;
                file = path;
                prefs = new Dictionary<string, object>();
                if (File.Exists(path))
                    foreach (string[] p in File.ReadAllLines(path).Select(l => l.Split(new[] { '\t' }, 3)).Where(p => p.Length == 3))
                        prefs[Unescape(p[0])] = p[1] == "i" ? (object)int.Parse(p[2]) : Unescape(p[2]);
                return prefs;
            }
        }

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");

        internal static void Forget() => prefs = null;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        /// <summary>
        /// Each Set rewrites the file at once, while Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        public static void SetString(string key, string value) { Prefs[key] = value ?? ""; Save(); }
        public static void SetInt(string key, int value) { Prefs[key] = value; Save(); }
        public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static void Save() =>
            File.WriteAllLines(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"),
                Prefs.Select(p => Escape(p.Key) + "\t" + (p.Value is int ? "i" : "s") + "\t" + Escape(p.Value.ToString())));
    }

    public enum KeyCode { Tab = 9, Return = 13, Escape = 27, KeypadEnter = 271, RightShift = 303, LeftShift = 304 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        /// <summary>
        /// Both give the same answer here, unlike Unity, where GetKeyDown holds only in the frame a
        /// key goes down and GetKey holds while it is kept down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => down.Contains(key);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => 0.02f;
    }

    public enum FullScreenMode { Windowed = 3 }

    public struct Resolution { public int width { get; set; } public int height { get; set; } }

    public static class Screen
    {
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; }
        public static void SetResolution(int width, int height, bool fullscreen)
        {   // the window is the host's: the console says what it became
            fullScreen = fullscreen;
            Host.Output.WriteLine($"Ventana {width}x{height}");
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Round(float f) => (float)Math.Round(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    // Unity's scripting runtime (.NET Standard 2.1) has string.Contains(string, StringComparison); net48 lacks it.
    public static class StringExtensions
    {
        public static bool Contains(this string s, string value, StringComparison comparison) => s.IndexOf(value, comparison) >= 0;
    }

    public struct Color { }
    public struct Vector2 { public float x, y; public Vector2(float x, float y) { this.x = x; this.y = y; } }
    public struct Vector2Int { }
    /// <summary>
    /// Returns the vector unchanged, unlike Unity, which scales it.
    /// </summary>
    public struct Vector3 { public static Vector3 operator *(Vector3 v, float f) => v; }
    public class Sprite : Object { }
    public class AudioClip : Object { }
}

// Namespaces the scripts name in `using` lines without using anything from them.
namespace UnityEngine.SceneManagement { internal static class Placeholder { } }
namespace UnityEngine.UIElements { internal static class Placeholder { } }
namespace UnityEngine.Pool { internal static class Placeholder { } }
namespace UnityEngine.Audio { internal static class Placeholder { } }
namespace UnityEngine.Assertions.Comparers { internal static class Placeholder { } }
namespace Unity.Collections { internal static class Placeholder { } }
