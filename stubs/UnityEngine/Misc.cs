// Stand-in for the Unity engine: HideFlags, Debug, PlayerPrefs, JsonUtility, Resources, and
// the UnityEngine.Events and UnityEngine.SceneManagement parts.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public enum LogType
    {
        Error = 0,
        Log = 3
    }

    // Log goes to standard output; errors and exceptions to standard error.
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        /// <summary>
        /// The context is ignored here; in Unity it ties the log entry to that object so the Editor
        /// can highlight it.
        /// </summary>
        public static void LogException(Exception exception, Object context)
        {
            string text = exception == null ? "null" : exception.GetType().FullName + ": " + exception.Message;
            Console.Error.WriteLine(text);
            if (exception != null) Console.Error.WriteLine(exception.StackTrace);
        }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log) Console.Out.WriteLine(text);
            else Console.Error.WriteLine(text);
        }
    }

    // Kept in memory for the process.
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static void SetString(string key, string value) { values[key] = value ?? ""; }

        public static string GetString(string key, string defaultValue)
        {
            object v;
            return values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }
    }

    // Public fields only (arrays and lists included), as Unity serialises them.
    public static class JsonUtility
    {
        /// <summary>
        /// Unlike Unity's JsonUtility, these options also fill public properties that have a public
        /// setter, and they skip private fields marked [SerializeField], which Unity fills.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            AllowTrailingCommas = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            IgnoreReadOnlyProperties = true
        };

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                return JsonSerializer.Deserialize(json, type, options);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }
    }

    // The stand-in has no asset files: Load finds only what the stand-in game put in Assets.
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            Object found;
            return Assets.TryGetValue(path, out found) ? found as T : null;
        }

        // Every live object of the type, active or not.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return new List<T>(Object.AllLive<T>()).ToArray();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0
    }

    public struct Scene
    {
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Loads at once here: sceneLoaded is raised.
        internal static void Load(string sceneName)
        {
            // Handlers get an empty default Scene, not the scene that was loaded as Unity passes.
            Scene active = new Scene();
            Events.UnityAction<Scene, LoadSceneMode> h = sceneLoaded;
            if (h == null) return;
            foreach (Delegate d in h.GetInvocationList())
            {
                try
                {
                    ((Events.UnityAction<Scene, LoadSceneMode>)d)(active, LoadSceneMode.Single);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
