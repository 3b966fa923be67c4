using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// The game's constants from the settings file (Resources "Settings", a flat JSON object of
    /// keys to values). Local values are read by Type; remote values are read by key and come from
    /// Firebase Remote Config, whose defaults are the values the settings file holds for those
    /// keys. Remote Config has no server here, so a refresh activates these defaults.
    /// </summary>
    public class Constants
    {
        private const string SETTINGS_RESOURCE = "Settings";

        public enum Type
        {
            GamePrefix,
            FallbackTransactions,
            TransactionsVersion,
            AvailableUserBucketDefinitions,
            SupportMail,
            Version,
            UseCloudSave,
            DailyRewardClaimType,
        }

        private static Constants instance;
        public static Constants Instance
        {
            get
            {
                if (instance == null)
                    instance = new Constants();
                return instance;
            }
        }

        private readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        private Dictionary<string, string> remoteValues = new Dictionary<string, string>();
        // Values handed out this session; a read with refresh takes the newest activated value.
        private readonly Dictionary<string, string> sessionValues = new Dictionary<string, string>();
        private readonly Dictionary<string, string> loggedValues = new Dictionary<string, string>();
        private readonly Dictionary<string, string> userPropertiesSent = new Dictionary<string, string>();

        /// <summary>
        /// True once the remote config has been activated (RefreshRemoteConfig).
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// Raised on every activation of the remote config, so readers can rebuild what they
        /// derived from remote values.
        /// </summary>
        public int Version { get; private set; }

        private Constants()
        {
            TextAsset asset = Resources.Load<TextAsset>(SETTINGS_RESOURCE);
            if (asset == null)
            {
                Debug.LogError("Settings file missing: Resources/" + SETTINGS_RESOURCE);
                return;
            }
            JObject json = JObject.Parse(asset.text);
            foreach (var property in json.Properties())
            {
                settings[property.Name] = asString(property.Value);
            }
            remoteValues = new Dictionary<string, string>(settings);
        }

        private static string asString(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null:
                    return null;
                case JTokenType.String:
                    return (string)token;
                case JTokenType.Boolean:
                    return (bool)token ? "true" : "false";
                case JTokenType.Integer:
                case JTokenType.Float:
                    return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
                default:
                    return token.ToString(Formatting.None);
            }
        }

        /// <summary>
        /// Fetches and activates the remote config. Without a config server the fetch ends at
        /// once and the defaults of the settings file are activated.
        /// </summary>
        public void RefreshRemoteConfig()
        {
            remoteValues = new Dictionary<string, string>(settings);
            Version++;
            Ready = true;
            Debug.Log("Remote config activated (defaults), version " + Version);
        }

        public bool IsOutdated
        {
            // Outdated when the remote config asks for a newer version than this build's.
            get
            {
                string minimumVersion = GetRemoteString("MinimumVersion");
                return !string.IsNullOrEmpty(minimumVersion) && compareVersions(GetFullVersion(), minimumVersion) < 0;
            }
        }

        private static int compareVersions(string a, string b)
        {
            string[] partsA = a.Split('.');
            string[] partsB = b.Split('.');
            for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
            {
                int numberA = i < partsA.Length ? int.Parse(partsA[i], CultureInfo.InvariantCulture) : 0;
                int numberB = i < partsB.Length ? int.Parse(partsB[i], CultureInfo.InvariantCulture) : 0;
                if (numberA != numberB)
                    return numberA.CompareTo(numberB);
            }
            return 0;
        }

        public string GetFullVersion()
        {
            return GetString(Type.Version);
        }

        public string GetString(Type type)
        {
            string value;
            return settings.TryGetValue(type.ToString(), out value) ? value : null;
        }

        public int GetInt(Type type)
        {
            string value = GetString(type);
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(Type type)
        {
            string value = GetString(type);
            return !string.IsNullOrEmpty(value) && bool.Parse(value);
        }

        /// <summary>
        /// A remote value by key, null when the key is unknown. loggable logs the value, user sets
        /// it as a tracking user property (each once per value), refresh takes the newest activated
        /// value instead of the one this session already handed out; allowDev would let a
        /// development config override the value, and there is none here.
        /// </summary>
        public string GetRemoteString(string key, bool loggable = false, bool user = false, bool refresh = false, bool allowDev = true)
        {
            string value;
            if (refresh || !sessionValues.TryGetValue(key, out value))
            {
                remoteValues.TryGetValue(key, out value);
                sessionValues[key] = value;
            }
            // Both are done once per value, not on every read.
            string done;
            if (loggable && (!loggedValues.TryGetValue(key, out done) || done != value))
            {
                loggedValues[key] = value;
                Debug.Log("RemoteConfig " + key + ": " + value);
            }
            if (user && value != null && (!userPropertiesSent.TryGetValue(key, out done) || done != value))
            {
                userPropertiesSent[key] = value;
                Tracking.SetUserProperty(key, value);
            }
            return value;
        }

        public bool GetRemoteBool(string key, bool loggable = false, bool user = false, bool refresh = false, bool allowDev = true)
        {
            string value = GetRemoteString(key, loggable, user, refresh, allowDev);
            return !string.IsNullOrEmpty(value) && bool.Parse(value);
        }

        public double GetRemoteDouble(string key, bool loggable = false, bool user = false, bool refresh = false, bool allowDev = true)
        {
            string value = GetRemoteString(key, loggable, user, refresh, allowDev);
            return string.IsNullOrEmpty(value) ? 0.0 : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public long GetRemoteLong(string key, bool loggable = false, bool user = false, bool refresh = false, bool allowDev = true)
        {
            string value = GetRemoteString(key, loggable, user, refresh, allowDev);
            return string.IsNullOrEmpty(value) ? 0 : long.Parse(value, CultureInfo.InvariantCulture);
        }
    }
}
