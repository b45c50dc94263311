// Stand-in for the Facebook SDK for Unity (namespace Facebook.Unity).
// FB.Init calls back at once. LogInWithReadPermissions logs in as the user named by the
// environment variable GAME_FB_USER (the Facebook user id; GAME_FB_NAME and GAME_FB_EMAIL are
// optional), and reports Cancelled when it is not set. FB.API answers a Graph query about that user
// ("/me?fields=...") with JSON made from the same settings. LogOut clears the token. Every call but the Graph
// call (answered on the next engine frame, as the SDK answers later) answers synchronously; each is printed as a "[facebook] ..." line.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }

        string RawResult { get; }

        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
    }

    public class AccessToken
    {
        public AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        public static AccessToken CurrentAccessToken { get; set; }

        public string TokenString { get; private set; }

        public string UserId { get; private set; }
    }

    internal sealed class FBResult : ILoginResult, IGraphResult
    {
        public string Error { get; set; }

        public string RawResult { get; set; }

        public bool Cancelled { get; set; }

        public AccessToken AccessToken { get; set; }
    }

    public sealed class FB
    {
        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// Both onHideUnity and authResponse are ignored in this stub, while the SDK calls
        /// onHideUnity when its own dialogs cover or uncover the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            Console.WriteLine("[facebook] init");
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// This does nothing in the stub, unlike the SDK, which logs an app activation event for
        /// App Events.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            string userId = Setting("GAME_FB_USER");
            FBResult result = new FBResult();
            if (string.IsNullOrEmpty(userId))
            {
                AccessToken.CurrentAccessToken = null;
                result.Cancelled = true;
                result.RawResult = "{\"cancelled\":true}";
                Console.WriteLine("[facebook] login cancelled (GAME_FB_USER is not set)");
            }
            else
            {
                AccessToken token = new AccessToken("token-" + userId, userId);
                AccessToken.CurrentAccessToken = token;
                result.AccessToken = token;
                Dictionary<string, object> raw = new Dictionary<string, object>();
                raw["user_id"] = userId;
                raw["access_token"] = token.TokenString;
                // Every requested permission is reported as granted, whereas a login in the SDK
                // can come back with some permissions declined.
                raw["granted_permissions"] = permissions == null ? new List<string>() : new List<string>(permissions);
                result.RawResult = JsonSerializer.Serialize(raw);
                Console.WriteLine("[facebook] login as " + userId);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Console.WriteLine("[facebook] logout");
        }

        /// <summary>
        /// formData is ignored and method is only printed, while the SDK sends both with the
        /// request. A POST here changes nothing and is answered like a GET.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Console.WriteLine("[facebook] graph " + method + " " + query);
            FBResult result = new FBResult();
            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null)
            {
                result.Error = "An active access token must be used to query information about the current user.";
                result.RawResult = string.Empty;
            }
            else
            {
                result.RawResult = Answer(query ?? string.Empty, token.UserId);
            }
            if (callback != null)
            {
                // The Graph answer comes back later, as the SDK's does: on the next frame.
                Action answer = null;
                answer = () => { UnityEngine.Engine.Frame -= answer; callback(result); };
                UnityEngine.Engine.Frame += answer;
            }
        }

        private static string Answer(string query, string userId)
        {
            string path = query;
            string fields = "id,name";
            int q = query.IndexOf('?');
            if (q >= 0)
            {
                path = query.Substring(0, q);
                foreach (string part in query.Substring(q + 1).Split('&'))
                {
                    if (part.StartsWith("fields=", StringComparison.Ordinal))
                    {
                        fields = Uri.UnescapeDataString(part.Substring(7));
                    }
                }
            }
            path = path.Trim('/');
            if (path != "me" && path != userId)
            {
                return "{\"data\":[]}";
            }

            string name = Setting("GAME_FB_NAME");
            if (string.IsNullOrEmpty(name))
            {
                name = "Facebook User";
            }
            int space = name.IndexOf(' ');
            string email = Setting("GAME_FB_EMAIL");
            Dictionary<string, object> user = new Dictionary<string, object>();
            foreach (string raw in fields.Split(','))
            {
                string field = raw.Trim();
                switch (field)
                {
                    case "id":
                        user["id"] = userId;
                        break;
                    case "name":
                        user["name"] = name;
                        break;
                    case "first_name":
                        user["first_name"] = space < 0 ? name : name.Substring(0, space);
                        break;
                    case "last_name":
                        user["last_name"] = space < 0 ? string.Empty : name.Substring(space + 1);
                        break;
                    case "email":
                        if (!string.IsNullOrEmpty(email))
                        {
                            user["email"] = email;
                        }
                        break;
                }
            }
            user["id"] = userId;
            return JsonSerializer.Serialize(user);
        }

        private static string Setting(string name)
        {
            return Environment.GetEnvironmentVariable(name);
        }
    }
}
