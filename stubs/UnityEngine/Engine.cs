// Stands in for the Unity engine: Time, Input, Screen, Application, Debug, PlayerPrefs, Resources and SceneManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Supplies the engine statics that game code reads, with fixed answers where a device would
    /// supply them. Time follows Host's frame clock, Input shows what Host has queued, PlayerPrefs
    /// keeps a JSON file under the data folder, and Resources reads files placed beside the
    /// program.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, Korean = 23 }

    public static class Time
    {
        internal static bool inFixed;
        public static float time => (float)Host.now;
        /// <summary>
        /// Unlike Unity, which measures each frame, deltaTime is always 1/60 outside FixedUpdate,
        /// and Host's fixed-step count ignores fixedDeltaTime.
        /// </summary>
        public static float deltaTime => inFixed ? fixedDeltaTime : 1f / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Input
    {
        internal static Vector3 mouse;
        internal static bool held, down, up;
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// Only button 0 ever reports, where Unity also tracks the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 320f;
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "save");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);
        public static void CancelQuit() { }
        /// <summary>
        /// Calls OnApplicationQuit once and only sets Host.Quitting, so the process keeps running,
        /// unlike Unity's Quit.
        /// </summary>
        public static void Quit()
        {
            if (Host.Quitting) return;
            foreach (MonoBehaviour b in Host.behaviours.ToArray()) if (!b.dead && b.go.inScene) Host.Call(b, "OnApplicationQuit");
            Host.Quitting = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Out.WriteLine(message);
        public static void LogError(object message) => Console.Out.WriteLine(message);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string[]> data;
        static string file;
        static Dictionary<string, string[]> D
        {
            get
            {
                if (data == null)
                {
                    file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                    data = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) : new Dictionary<string, string[]>();
                }
                return data;
            }
        }
        internal static void Forget() { data = null; }
        static string Get(string key, string type) => D.TryGetValue(key, out string[] v) && v[0] == type ? v[1] : null;
        /// <summary>
        /// Writes the whole file on every set, where Unity writes preferences on Save or at quit.
        /// </summary>
        static void Set(string key, string type, string value) { D[key] = new[] { type, value }; Save(); }
        public static int GetInt(string key, int defaultValue = 0) { string v = Get(key, "i"); return v == null ? defaultValue : int.Parse(v); }
        public static float GetFloat(string key, float defaultValue = 0f) { string v = Get(key, "f"); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static string GetString(string key, string defaultValue = "") => Get(key, "s") ?? defaultValue;
        public static void SetInt(string key, int value) => Set(key, "i", value.ToString());
        public static void SetFloat(string key, float value) => Set(key, "f", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s", value);
        public static bool HasKey(string key) => D.ContainsKey(key);
        public static void DeleteKey(string key) { if (D.Remove(key)) Save(); }
        public static void DeleteAll() { D.Clear(); Save(); }
        public static void Save() => File.WriteAllText(file ?? Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonSerializer.Serialize(D));
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        static Object LoadFile(string file, Type type)
        {
            string key = type.Name + ":" + file;
            if (cache.TryGetValue(key, out Object o)) return o;
            if (!File.Exists(file)) return null;
            string n = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(Sprite)) o = new Sprite { name = n };
            else if (type == typeof(AudioClip)) o = new AudioClip { name = n };
            else o = new TextAsset(File.ReadAllText(file)) { name = n };
            return cache[key] = o;
        }
        static string Ext(Type t) => t == typeof(Sprite) ? ".png" : t == typeof(AudioClip) ? ".wav" : t == typeof(TextAsset) ? ".txt" : null;
        public static T Load<T>(string path) where T : Object
        {
            string ext = Ext(typeof(T));
            return ext == null ? null : (T)LoadFile(Path.Combine(Root, path + ext), typeof(T));
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path), ext = Ext(typeof(T));
            if (ext == null || !Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*" + ext).OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal)
                .Select(f => (T)LoadFile(f, typeof(T))).ToArray();
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Host.pendingScene = sceneName; }
    }
}
