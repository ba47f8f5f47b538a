// Stand-in for the Unity player's runtime services: Application (player settings, which the host
// sets here), Debug (to the console), SystemInfo, Screen, QualitySettings, Resources (JSON files of a
// ScriptableObject's serialized fields, in any folder named Resources under Application.dataPath)
// and JsonUtility (handed on to Newtonsoft.Json, with Unity's field rules).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        private static string _persistentDataPath;
        private static string _streamingAssetsPath;
        private static NetworkReachability? _internetReachability;

        static Application()
        {
            Reset();
        }

        /// <summary>
        /// Created when read, as the player guarantees it exists.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set => _persistentDataPath = value;
        }

        /// <summary>
        /// The folder that holds the Resources folders; by default the program's own.
        /// </summary>
        public static string dataPath { get; set; }

        public static string streamingAssetsPath
        {
            get => _streamingAssetsPath ?? Path.Combine(dataPath, "StreamingAssets");
            set => _streamingAssetsPath = value;
        }

        /// <summary>
        /// The host sets version and platform here; in Unity both are read-only and come from the
        /// player build.
        /// </summary>
        public static string version { get; set; }
        public static RuntimePlatform platform { get; set; }
        public static int targetFrameRate { get; set; }

        /// <summary>
        /// The machine's network state unless the host has set one.
        /// </summary>
        public static NetworkReachability internetReachability
        {
            get => _internetReachability ?? (NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable);
            set => _internetReachability = value;
        }

        public static event LogCallback logMessageReceived;

        internal static void OnLog(string message, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(message, stackTrace, type);
        }

        internal static void Reset()
        {
            _persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "Core");
            _streamingAssetsPath = null;
            _internetReachability = null;
            dataPath = AppContext.BaseDirectory;
            version = "1.0";
            platform = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            targetFrameRate = -1;
        }
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null)
        {
            Write(LogType.Log, message?.ToString(), "");
        }

        public static void LogWarning(object message, Object context = null)
        {
            Write(LogType.Warning, message?.ToString(), "");
        }

        public static void LogError(object message, Object context = null)
        {
            Write(LogType.Error, message?.ToString(), "");
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace);
        }

        /// <summary>
        /// Log, warning and error calls pass an empty stack trace to logMessageReceived, where
        /// Unity passes the caller's stack trace, subject to the player's stack-trace settings.
        /// </summary>
        private static void Write(LogType type, string message, string stackTrace)
        {
            Console.WriteLine(type == LogType.Log ? message : type == LogType.Exception ? $"{type}: {message}\n{stackTrace}" : $"{type}: {message}");
            Application.OnLog(message, stackTrace, type);
        }
    }

    public static class SystemInfo
    {
        static SystemInfo()
        {
            Reset();
        }

        /// <summary>
        /// By default derived from the machine's name, so it stays the same between runs.
        /// </summary>
        public static string deviceUniqueIdentifier { get; set; }
        /// <summary>
        /// Settable here; in Unity both deviceName and deviceUniqueIdentifier are read-only.
        /// </summary>
        public static string deviceName { get; set; }
        public static string operatingSystem => RuntimeInformation.OSDescription;

        internal static void Reset()
        {
            deviceName = Environment.MachineName;
            deviceUniqueIdentifier = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(deviceName))).ToLowerInvariant();
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }

        public override string ToString()
        {
            return $"{width} x {height}";
        }
    }

    public static class Screen
    {
        static Screen()
        {
            Reset();
        }

        /// <summary>
        /// The display's resolution, as the host sets it.
        /// </summary>
        public static Resolution currentResolution { get; set; }
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size takes effect at once here; in Unity, Screen.width and height show it
            // only after the current frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            currentResolution = new Resolution { width = 1920, height = 1080 };
            SetResolution(1920, 1080, false);
        }
    }

    public static class QualitySettings
    {
        private static int level;

        static QualitySettings()
        {
            Reset();
        }

        /// <summary>
        /// Settable here; in Unity the list is read-only and fixed by the project's quality
        /// settings.
        /// </summary>
        public static string[] names { get; set; }

        public static void SetQualityLevel(int index)
        {
            level = index;
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        internal static void Reset()
        {
            names = new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
            level = names.Length - 1;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Loads Resources/{path}.json into a new asset of type T, once; null when there is none.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue(path, out Object asset))
            {
                string file = Directory.EnumerateDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories)
                    .Select(folder => Path.Combine(folder, path + ".json"))
                    .FirstOrDefault(File.Exists);
                if (file == null)
                {
                    return null;
                }
                asset = Host.Asset(typeof(T), a => JsonUtility.FromJsonOverwrite(File.ReadAllText(file), a));
                loaded[path] = asset;
            }
            return asset as T;
        }

        internal static void Reset()
        {
            loaded.Clear();
        }
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new SerializedFieldsResolver() };

        /// <summary>
        /// Newtonsoft also reads dictionaries and top-level arrays, which Unity's JsonUtility does
        /// not support.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            JsonConvert.PopulateObject(json, objectToOverwrite, Settings);
        }

        /// <summary>
        /// Unity's rule: public fields and fields marked [SerializeField]; no properties.
        /// </summary>
        private class SerializedFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = new List<MemberInfo>();
                for (Type t = objectType; t != null; t = t.BaseType)
                {
                    // Unlike Unity, which skips readonly fields, this filter lets them through,
                    // and CreateProperty then marks them writable.
                    fields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))));
                }
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = true;
                property.Writable = true;
                return property;
            }
        }
    }
}
