// Stand-in for UnityEngine's runtime services (Time, Input, Screen, Application, Resources, Debug,
// PlayerPrefs, WWW, SystemInfo). Time and input come from Host; Resources reads the Resources
// folder beside the game's assembly and the prefabs the host registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get => scale; set => scale = value; }

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            deltaTime = seconds * scale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            scale = 1;
            deltaTime = unscaledDeltaTime = time = timeSinceLevelLoad = 0;
        }
    }

    public enum TouchPhase { Began, Moved, Ended }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input of the current frame, set through Host before the frame is stepped.</summary>
    public static class Input
    {
        static string key;

        public static Touch[] touches { get; private set; } = new Touch[0];
        public static Vector3 mousePosition { get; private set; }
        public static bool multiTouchEnabled { get; set; }

        /// <summary>
        /// Only the one key set for the frame reads as down, and any string is just compared; Unity
        /// can report several keys at once and throws for an unknown key name.
        /// </summary>
        public static bool GetKeyDown(string name) => key == name;

        internal static void SetTouches(Touch[] value)
        {
            touches = value;
            if (value.Length > 0) mousePosition = value[0].position;
        }

        internal static void SetKey(string name) => key = name;

        internal static void Clear()
        {
            touches = new Touch[0];
            key = null;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1024;
        public static int height { get; private set; } = 600;

        /// <summary>
        /// The fullscreen argument is ignored and the size takes effect at once; Unity applies a
        /// resolution change when the current frame finishes.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            width = w;
            height = h;
        }
    }

    public static class Application
    {
        public static int targetFrameRate;
        public static readonly List<string> OpenedURLs = new List<string>();

        public static void Quit()
        {
            Console.WriteLine("Application.Quit");
            Host.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
            OpenedURLs.Add(url);
        }

        /// <summary>
        /// Nothing is returned here; Unity returns an AsyncOperation for the load.
        /// </summary>
        public static void LoadLevelAdditiveAsync(string name) => Host.RequestScene(name);
    }

    public static class Resources
    {
        static readonly Dictionary<string, TextAsset> texts = new Dictionary<string, TextAsset>();

        /// <summary>A registered prefab, or a text asset of the Resources folder (any extension), or null.</summary>
        public static Object Load(string path)
        {
            Object prefab = Host.LoadPrefab(path);
            if (prefab != null) return prefab;
            if (texts.TryGetValue(path, out TextAsset text)) return text;
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            if (file == null) return null;
            return texts[path] = new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(file) };
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
            Host.Errors.Add(message?.ToString());
        }
    }

    /// <summary>Saved to PlayerPrefs.txt beside the assembly, one key and value a line.</summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(file))
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[line.Substring(0, tab)] = line.Substring(tab + 1);
                    }
                return values;
            }
        }

        static void Write(string key, string value)
        {
            Values[key] = value;
            // Every set rewrites the whole file at once; Unity writes preferences to disk on Save
            // or when the application quits.
            File.WriteAllLines(file, Values.Select(p => p.Key + "\t" + p.Value));
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;
        public static void SetInt(string key, int value) => Write(key, value.ToString());
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => Write(key, value);

        public static void DeleteAll()
        {
            values = new Dictionary<string, string>();
            File.Delete(file);
        }
    }

    public sealed class WWWForm
    {
        public readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        public void AddField(string fieldName, string value) => fields[fieldName] = value;
    }

    /// <summary>Records the request and completes at once; nothing goes on the network.</summary>
    public sealed class WWW
    {
        public static readonly List<WWW> Sent = new List<WWW>();
        public readonly string url;
        public readonly WWWForm form;
        public bool isDone => true;

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
            Sent.Add(this);
        }
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
    }
}
