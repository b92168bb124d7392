// Stand-in for UnityEngine's Application, PlayerPrefs, Resources, TextAsset, Debug, Screen,
// SystemInfo and the Android Java bridge (answered from the machine's culture).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, Android, WebGLPlayer }
    public enum DeviceType { Handheld, Desktop }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        static string dataPath = Path.Combine(Path.GetTempPath(), "busgame-data");

        /// <summary>The host's part chooses this folder; PlayerPrefs live in it.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(dataPath); return dataPath; }
            // Unity's persistentDataPath is read-only; this setter also drops the cached
            // PlayerPrefs, so they are read again from the new folder.
            set { dataPath = value; PlayerPrefs.Reload(); }
        }
        /// <summary>
        /// Always LinuxPlayer and never the Editor here, whereas Unity reports the platform
        /// actually running and whether it is the Editor.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static SystemLanguage systemLanguage
        {
            get
            {
                string english = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "iv" ? "English" : new CultureInfo(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName).EnglishName;
                return Enum.TryParse(english.Split(' ')[0], out SystemLanguage lang) ? lang : SystemLanguage.Unknown;
            }
        }
    }

    public static class SystemInfo
    {
        /// <summary>A desktop unless the host's part plays on a tablet (Handheld); the engine's reset sets it back.</summary>
        public static DeviceType deviceType = DeviceType.Desktop;
        public static string deviceUniqueIdentifier { get { return Environment.MachineName + "-" + Environment.UserName; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed numbers here; Unity's Screen.width and height are read-only and follow the real
        /// display.
        /// </summary>
        public static int width = 1920;
        public static int height = 1080;
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Reload() { values = null; }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
                    }
                return values;
            }
        }
        /// <summary>
        /// Each set rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// Save or a normal quit.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public byte[] bytes { get; }
        public TextAsset(string text) : this(text, System.Text.Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(string text, byte[] bytes) { this.text = text; this.bytes = bytes; }
        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        /// <summary>The folder of data files read as TextAsset: Resources beside the program.</summary>
        public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The host's part registers an asset (a prefab, placeholder art) under its Resources path.
        /// A GameObject registered here is a prefab: out of the scene, copied by Instantiate.</summary>
        public static T Register<T>(string path, T asset) where T : Object
        {
            registered[path] = Asset(asset);
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(path);
            return asset;
        }

        /// <summary>Takes a GameObject out of the scene as a prefab asset (no lifecycle, not found by Find).</summary>
        public static T Asset<T>(T asset) where T : Object
        {
            GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go != null && !go.isAsset) EngineLoop.SetAsset(go, true);
            return asset;
        }

        internal static void Clear() { registered.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out Object found))
            {
                if (type.IsInstanceOfType(found)) return found;
                if (found is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            }
            // Unity loads any asset type from Resources; here only registered assets or files read
            // as TextAsset are found, and each call builds a new TextAsset.
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string dir = Path.GetDirectoryName(Path.Combine(folder, path));
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault();
            if (file == null) return null;
            byte[] bytes = File.ReadAllBytes(file);
            return new TextAsset(File.ReadAllText(file), bytes) { name = Path.GetFileName(path) };
        }
        public static Object GetBuiltinResource(Type type, string path)
        {
            // Unity hands back its own built-in asset; this gives a new empty object named after
            // the path.
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }
    }

    public static class Debug
    {
        /// <summary>Exceptions thrown by scripts in the loop: Unity logs them and goes on, and so does this.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();
        /// <summary>
        /// Unity always logs; here messages print only when the BUSGAME_LOG environment variable is
        /// set.
        /// </summary>
        public static bool quiet = Environment.GetEnvironmentVariable("BUSGAME_LOG") == null;

        public static void Log(object message) { if (!quiet) Console.WriteLine(message); }
        public static void LogWarning(object message) { if (!quiet) Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { if (!quiet) Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception e)
        {
            exceptions.Add(e);
            if (!quiet) Console.Error.WriteLine(e);
        }
    }

    /// <summary>Stand-in for the Android Java bridge: answers java/util/Locale from the machine's culture.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal readonly CultureInfo culture;
        internal AndroidJavaObject(CultureInfo culture) { this.culture = culture; }

        public T Call<T>(string methodName, params object[] args)
        {
            object result = null;
            CultureInfo display = args.Length > 0 && args[0] is AndroidJavaObject o && o.culture != null ? o.culture : culture;
            // Only getDisplayLanguage, getLanguage and getCountry get an answer; any other method
            // gives default(T), where Unity would call into Java.
            if (methodName == "getDisplayLanguage" && culture != null)
                result = display.Name == "en-US" ? new CultureInfo(culture.TwoLetterISOLanguageName).EnglishName.Split(' ')[0] : culture.Parent.DisplayName;
            else if (methodName == "getLanguage" && culture != null) result = culture.TwoLetterISOLanguageName;
            else if (methodName == "getCountry" && culture != null) result = culture.Name.Contains("-") ? culture.Name.Split('-')[1] : "";
            return result is T t ? t : default(T);
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        readonly string className;
        public AndroidJavaClass(string className) : base(null) { this.className = className; }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "java/util/Locale" && methodName == "getDefault")
                return (T)(object)new AndroidJavaObject(CultureInfo.CurrentUICulture.Name == "" ? new CultureInfo("en-US") : CultureInfo.CurrentUICulture);
            return default(T);
        }
        public T GetStatic<T>(string fieldName)
        {
            if (className == "java/util/Locale" && fieldName == "US") return (T)(object)new AndroidJavaObject(new CultureInfo("en-US"));
            return default(T);
        }
    }
}
