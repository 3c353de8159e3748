// Stand-in for UnityEngine.Application, SystemLanguage, PlayerPrefs and Resources (Unity engine core).
// persistentDataPath is a real folder (UNITY_PERSISTENT_DATA_PATH overrides it); PlayerPrefs live in a JSON
// file there; Resources.Load finds a ScriptableObject already in memory by its name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Chinese = 6, English = 10, German = 15, Russian = 30, Spanish = 34,
        ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity3d", "persistent");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        public static string version
        {
            get
            {
                var asm = Assembly.GetEntryAssembly();
                var v = asm == null ? null : asm.GetName().Version;
                return v == null ? "0" : v.ToString(3);
            }
        }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// The body is empty, so no page opens. Unity opens the URL in the system's browser.
        /// </summary>
        public static void OpenURL(string url) { }
        public static void Quit() { EngineLoop.Quit(); }

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                // Any language other than these five gives Unknown here. Unity reports many more
                // languages.
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "en": return SystemLanguage.English;
                    case "de": return SystemLanguage.German;
                    case "ru": return SystemLanguage.Russian;
                    case "es": return SystemLanguage.Spanish;
                    case "zh":
                        var n = culture.Name;
                        return n.Contains("Hant") || n.EndsWith("TW") || n.EndsWith("HK") || n.EndsWith("MO")
                            ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> s_values;
        static string s_loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, int> Values
        {
            get
            {
                var path = FilePath;
                if (s_values == null || s_loadedFrom != path)
                {
                    s_loadedFrom = path;
                    s_values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(path))
                        : new Dictionary<string, int>();
                }
                return s_values;
            }
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // Each SetInt writes the whole file at once. Unity keeps changes in memory until
            // PlayerPrefs.Save or quit.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out int value) ? value : defaultValue;
        }
    }

    public static class Resources
    {
        /// <summary>The loaded asset (ScriptableObject) named by the path, as a Resources folder would hold it; null if none.</summary>
        public static Object Load(string path) { foreach (Object o in Lifecycle.FindObjects(typeof(ScriptableObject))) if (o.name == path) return o; return null; }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { progress = 1f, isDone = true }; }
    }
}
