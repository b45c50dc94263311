// Stand-in for Firebase (namespaces Firebase, Firebase.Analytics, Firebase.RemoteConfig).
// The dependency check answers Available at once. Analytics events are printed as
// "[firebase] ..." lines. Remote Config holds no server values: GetValue returns the defaults the
// game set with SetDefaults (an empty value for an unknown key), FetchAsync completes successfully
// and Info then says Success.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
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

    public sealed class FirebaseApp
    {
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly string Text;

        public Parameter(string parameterName, string parameterValue)
        {
            Name = parameterName;
            Text = parameterValue;
        }

        public Parameter(string parameterName, long parameterValue)
        {
            Name = parameterName;
            Text = parameterValue.ToString(CultureInfo.InvariantCulture);
        }

        public Parameter(string parameterName, double parameterValue)
        {
            Name = parameterName;
            Text = parameterValue.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class FirebaseAnalytics
    {
        public static readonly string EventLogin = "login";

        public static void LogEvent(string name)
        {
            LogEvent(name, new Parameter[0]);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, int parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, string parameterName, double parameterValue)
        {
            LogEvent(name, new Parameter(parameterName, parameterValue));
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            StringBuilder sb = new StringBuilder("[firebase] event ").Append(name);
            if (parameters != null)
            {
                foreach (Parameter p in parameters)
                {
                    if (p != null)
                    {
                        sb.Append(' ').Append(p.Name).Append('=').Append(p.Text);
                    }
                }
            }
            Console.WriteLine(sb.ToString());
        }

        public static void SetUserId(string userId)
        {
            Console.WriteLine("[firebase] user id " + userId);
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

    public enum FetchFailureReason
    {
        Invalid,
        Throttled,
        Error
    }

    public struct ConfigValue
    {
        private readonly string text;

        internal ConfigValue(string text)
        {
            this.text = text;
        }

        public string StringValue
        {
            get { return text ?? string.Empty; }
        }

        public long LongValue
        {
            get
            {
                long l;
                if (long.TryParse(StringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
                {
                    return l;
                }
                double d;
                return double.TryParse(StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (long)d : 0L;
            }
        }
    }

    public sealed class ConfigInfo
    {
        internal DateTime fetchTime = DateTime.MinValue;
        internal LastFetchStatus status = LastFetchStatus.Pending;

        public DateTime FetchTime
        {
            get { return fetchTime; }
        }

        public DateTime ThrottledEndTime
        {
            // A fixed value in this stub; Firebase reports when the throttling from the last fetch
            // ends.
            get { return DateTime.MinValue; }
        }

        public FetchFailureReason LastFetchFailureReason
        {
            // Also fixed in this stub, whatever the last fetch did; Firebase gives the reason the
            // last fetch failed.
            get { return FetchFailureReason.Invalid; }
        }

        public LastFetchStatus LastFetchStatus
        {
            get { return status; }
        }
    }

    public static class FirebaseRemoteConfig
    {
        private static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
        private static readonly ConfigInfo info = new ConfigInfo();

        public static ConfigInfo Info
        {
            get { return info; }
        }

        public static void SetDefaults(IDictionary<string, object> values)
        {
            lock (defaults)
            {
                defaults.Clear();
                if (values == null)
                {
                    return;
                }
                foreach (KeyValuePair<string, object> pair in values)
                {
                    object v = pair.Value;
                    defaults[pair.Key] = v == null ? string.Empty : v is bool ? ((bool)v ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture);
                }
            }
        }

        public static ConfigValue GetValue(string key)
        {
            lock (defaults)
            {
                string text;
                return new ConfigValue(key != null && defaults.TryGetValue(key, out text) ? text : string.Empty);
            }
        }

        public static ConfigValue GetValue(string key, string ns)
        {
            // The namespace is ignored in this stub, so every namespace reads the one set of
            // defaults; Firebase keeps values per namespace.
            return GetValue(key);
        }

        public static Task FetchAsync()
        {
            info.fetchTime = DateTime.Now;
            info.status = LastFetchStatus.Success;
            return Task.CompletedTask;
        }

        public static bool ActivateFetched()
        {
            // Always true in this stub, and nothing changes; Firebase returns false when there is
            // no fetched config or it was already activated, and otherwise makes the fetched
            // values current.
            return true;
        }
    }
}
