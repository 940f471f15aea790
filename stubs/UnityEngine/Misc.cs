// Stand-in for the Unity engine: Time, Random, PlayerPrefs (in memory), Input (a finger that the host sets),
// Screen, Application, Debug, Social, iOS Device. Everything that Unity would show or open is printed to Console.Out.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;

        public static float time { get { return (float)now; } }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get { return (float)now; } }
        public static float unscaledDeltaTime { get { return deltaTime; } }
        /// <summary>
        /// Follows the simulated clock that Advance moves, not real elapsed time as in Unity, so it
        /// stands still between calls to Advance.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)now; } }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            now += dt;
            frameCount++;
        }

        internal static void Reset()
        {
            now = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }

    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed)
        {
            rng = new System.Random(seed);
        }

        /// <summary>
        /// NextDouble gives a value in [0, 1), so 1 is never returned here, while Unity's
        /// Random.value may also return 1; the float Range below likewise never reaches max.
        /// </summary>
        public static float value { get { return (float)rng.NextDouble(); } }

        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        public static int Range(int min, int max)
        {
            if (min < max)
                return rng.Next(min, max);
            if (min > max)
                return rng.Next(max + 1, min + 1);
            return min;
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f)
                        return v;
                }
            }
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> data = new Dictionary<string, object>();

        /// <summary>Host addition: every stored key/value pair, sorted by key.</summary>
        public static IEnumerable<KeyValuePair<string, object>> All
        {
            get
            {
                List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>(data);
                list.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
                return list;
            }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v; return data.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { object v; return data.TryGetValue(key, out v) && v is float ? (float)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { object v; return data.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static void SetInt(string key, int value) { data[key] = value; }
        public static void SetFloat(string key, float value) { data[key] = value; }
        public static void SetString(string key, string value) { data[key] = value; }
        public static bool HasKey(string key) { return data.ContainsKey(key); }
        public static void DeleteKey(string key) { data.Remove(key); }
        public static void DeleteAll() { data.Clear(); }
        /// <summary>
        /// Empty body: nothing is written anywhere and stored keys last only as long as the
        /// process, unlike Unity, which writes them to disk.
        /// </summary>
        public static void Save() { }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static Touch[] current = new Touch[0];

        public static int touchCount { get { return current.Length; } }
        public static Touch[] touches { get { return (Touch[])current.Clone(); } }

        public static Touch GetTouch(int index)
        {
            return current[index];
        }

        /// <summary>Host addition: the single finger, kept for the next frames until changed or cleared.</summary>
        public static void SetTouch(Vector2 position, TouchPhase phase)
        {
            Vector2 delta = current.Length > 0 ? position - current[0].position : Vector2.zero;
            Touch touch = new Touch();
            touch.fingerId = 0;
            touch.position = position;
            touch.deltaPosition = delta;
            touch.phase = phase;
            current = new Touch[] { touch };
        }

        /// <summary>Host addition: no finger on the screen.</summary>
        public static void ClearTouches()
        {
            current = new Touch[0];
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;

        /// <summary>
        /// The fullscreen argument is ignored here, unlike Unity, which applies it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        public static string version { get; set; } = "1.0";

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Fixed false here, whereas Unity gives true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message)
        {
            Console.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + (message == null ? "Null" : message.ToString()));
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + (message == null ? "Null" : message.ToString()));
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public static class Social
    {
        public static void ShowLeaderboardUI()
        {
            Console.WriteLine("Social.ShowLeaderboardUI");
        }
    }
}

namespace UnityEngine.iOS
{
    public static class Device
    {
        /// <summary>
        /// Always true and only prints here, where Unity asks iOS to show its review prompt.
        /// </summary>
        public static bool RequestStoreReview()
        {
            System.Console.WriteLine("Device.RequestStoreReview");
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    // Only so that `using UnityEngine.Rendering;` resolves.
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}
