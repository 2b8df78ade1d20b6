// Stand-in for Unity's platform services, written for these scripts; not Unity's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage { Arabic, Chinese, English, French, German, Spanish, ChineseSimplified, ChineseTraditional, Unknown }

    public static class Time
    {
        internal static double t;
        public static float time => (float)t;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class Application
    {
        static string data, temp = Path.Combine(Path.GetTempPath(), "unity-standin");
        /// <summary>
        /// Settable here, creating the folder; Unity's persistentDataPath is read-only.
        /// </summary>
        public static string persistentDataPath { get { return data ?? (persistentDataPath = Path.Combine(temp, "persistent")); } set { data = Directory.CreateDirectory(value).FullName; } }
        public static string temporaryCachePath => Directory.CreateDirectory(Path.Combine(temp, "cache")).FullName;
        public static string streamingAssetsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Fixed values; Unity reports the player's version and whether it runs in the editor.
        /// </summary>
        public static string version => "1.0";
        public static bool isEditor => false;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage { get; set; } = Language(CultureInfo.CurrentCulture);
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);

        static SystemLanguage Language(CultureInfo c)
        {
            SystemLanguage l;
            return Enum.TryParse(c.EnglishName.Split(' ')[0], out l) ? l : SystemLanguage.Unknown;
        }
    }

    public static class PlayerPrefs
    {
        static string file;
        static Dictionary<string, string> prefs;
        static string Code(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        static string Text(string s) => Encoding.UTF8.GetString(Convert.FromBase64String(s));

        static Dictionary<string, string> Prefs
        {
            get
            {
                var f = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (f != file)
                    prefs = (File.Exists(file = f) ? File.ReadAllLines(f) : new string[0]).Select(l => l.Split(' ')).ToDictionary(p => Text(p[0]), p => Text(p[1]));
                return prefs;
            }
        }

        static string Get(string key, char type)
        {
            string v;
            return Prefs.TryGetValue(key, out v) && v[0] == type ? v.Substring(1) : null;
        }

        static void Set(string key, string value)
        {
            Prefs[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Every set rewrites the file at once; Unity keeps changes in memory until
            // PlayerPrefs.Save or quit.
            File.WriteAllLines(file, prefs.Select(p => Code(p.Key) + " " + Code(p.Value)));
        }

        public static void SetInt(string key, int value) => Set(key, "i" + value);
        public static void SetString(string key, string value) => Set(key, "s" + value);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') == null ? defaultValue : int.Parse(Get(key, 'i'));
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Func<GameObject>> factories = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        /// <summary>
        /// Empty body: nothing is released, unlike Unity's UnloadAsset.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        /// <summary>
        /// Not a Unity method: a prefab path maps to a factory whose object is built on first load,
        /// deactivated and cached; registering again drops the cached one.
        /// </summary>
        public static void RegisterPrefab(string path, Func<GameObject> factory)
        {
            factories[path] = factory;
            prefabs.Remove(path);
        }

        static Object Load(string path, Type type)
        {
            var f = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path);
            bool sprite = type == typeof(Sprite);
            f = (sprite ? new[] { ".png" } : new[] { ".xml", ".txt" }).Select(e => f + e).FirstOrDefault(File.Exists);
            if (type == typeof(TextAsset))
                return f == null ? null : new TextAsset(File.ReadAllText(f));
            if (sprite)
            {
                if (f == null)
                    return null;
                var t = new Texture2D(2, 2);
                t.LoadImage(File.ReadAllBytes(f));
                return Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
            }
            Func<GameObject> make;
            GameObject g;
            if (!factories.TryGetValue(path, out make))
                return null;
            if (!prefabs.TryGetValue(path, out g) || g == null)
            {
                prefabs[path] = g = make();
                g.SetActive(false);
                g.factory = make;
            }
            return type == typeof(GameObject) ? g : (Object)g.GetComponent(type);
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var r = new ResourceRequest();
            Engine.Later(() =>
            {
                r.asset = Load(path, typeof(T));
                r.isDone = true;
            });
            return r;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName)).Select(b => b.ToString("x2")));
    }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
    }

    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
    }

    public static class Handheld
    {
        public static void Vibrate() => Console.WriteLine("Vibrate");
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
