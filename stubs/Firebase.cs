// Stand-in for Firebase core (dependency check) and Firebase Remote Config.
// The dependency check answers Available; a fetch reads a flat JSON object of key -> value from the
// file named by the environment variable REMOTE_CONFIG, and fails where there is none.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableDisabled,
        UnavailableInvalid,
        UnavilableMissing,
        UnavailablePermission,
        UnavailableUpdaterequired,
        UnavailableUpdating,
        UnavailableOther
    }

    public class FirebaseApp
    {
        /// <summary>
        /// Always answers Available without checking anything here, unlike Firebase, which checks
        /// the device's dependencies and can answer another status.
        /// </summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            Console.WriteLine("[Firebase] CheckAndFixDependenciesAsync Available");
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus
    {
        Success,
        Failure,
        Pending
    }

    public class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus;
    }

    public class ConfigValue
    {
        private string text;

        public ConfigValue(string text)
        {
            this.text = text;
        }

        public string StringValue
        {
            get { return text ?? ""; }
        }

        public long LongValue
        {
            get { return (long)DoubleValue; }
        }

        public double DoubleValue
        {
            get
            {
                double value;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return value;
                }
                return 0;
            }
        }

        public bool BooleanValue
        {
            get { return text == "true" || text == "1"; }
        }
    }

    public static class FirebaseRemoteConfig
    {
        private static Dictionary<string, string> defaults = new Dictionary<string, string>();
        private static Dictionary<string, string> fetched;
        private static Dictionary<string, string> active = new Dictionary<string, string>();
        private static ConfigInfo info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Pending };

        public static ConfigInfo Info
        {
            get { return info; }
        }

        public static IEnumerable<string> Keys
        {
            get { return new List<string>(active.Keys); }
        }

        public static void SetDefaults(IDictionary<string, object> values)
        {
            defaults = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> pair in values)
            {
                defaults[pair.Key] = pair.Value is bool ? ((bool)pair.Value ? "true" : "false") : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
            }
            Console.WriteLine("[Firebase] SetDefaults " + defaults.Count);
        }

        /// <summary>
        /// cacheExpiration is ignored here, so every call rereads the file, whereas Firebase serves
        /// cached values that are younger than that age instead of fetching again.
        /// </summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            fetched = null;
            info.LastFetchStatus = LastFetchStatus.Failure;
            string path = Environment.GetEnvironmentVariable("REMOTE_CONFIG");
            if (string.IsNullOrEmpty(path))
            {
                return Fail(new InvalidOperationException("REMOTE_CONFIG is not set"));
            }
            Dictionary<string, string> values = new Dictionary<string, string>();
            try
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Object)
                    {
                        return Fail(new InvalidDataException(path + " is not a JSON object"));
                    }
                    foreach (JsonProperty property in document.RootElement.EnumerateObject())
                    {
                        JsonElement value = property.Value;
                        values[property.Name] = value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
                    }
                }
            }
            catch (Exception e)
            {
                return Fail(new InvalidDataException(path + ": " + e.Message, e));
            }
            fetched = values;
            info.LastFetchStatus = LastFetchStatus.Success;
            Console.WriteLine("[Firebase] FetchAsync Success " + values.Count);
            return Task.CompletedTask;
        }

        private static Task Fail(Exception e)
        {
            Console.WriteLine("[Firebase] FetchAsync Failure " + e.Message);
            return Task.FromException(e);
        }

        public static bool ActivateFetched()
        {
            bool activated = fetched != null;
            if (activated)
            {
                active = fetched;
                fetched = null;
            }
            Console.WriteLine("[Firebase] ActivateFetched " + activated);
            return activated;
        }

        public static ConfigValue GetValue(string key)
        {
            string text;
            if (!active.TryGetValue(key, out text))
            {
                defaults.TryGetValue(key, out text);
            }
            Console.WriteLine("[Firebase] GetValue " + key + " " + text);
            return new ConfigValue(text);
        }
    }
}
