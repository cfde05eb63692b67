// Stand-in for the Facebook SDK for Unity (Facebook.Unity, Facebook.MiniJSON): a sign-in service with one stand-in user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface IAppRequestResult : IResult
    {
    }

    internal class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        /// <summary>
        /// Cancelled is always false in this stub, whereas the Facebook SDK reports true when the
        /// user backs out of a login or share dialog.
        /// </summary>
        public bool Cancelled { get { return false; } }
        public string PostId { get { return ResultDictionary.TryGetValue("postId", out object id) ? id as string : null; } }

        public Result(Dictionary<string, object> data, string error = null)
        {
            Error = error;
            ResultDictionary = data;
            RawResult = MiniJSON.Json.Serialize(data);
        }

        public override string ToString()
        {
            return RawResult;
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; internal set; }
        public string TokenString { get; internal set; }
        public IEnumerable<string> Permissions { get; internal set; }
    }

    public static class FB
    {
        private const string UserId = "100000000000001";
        private static readonly Dictionary<string, object> _user = new Dictionary<string, object>
        {
            { "id", UserId }, { "first_name", "Stand-in" }, { "last_name", "User" }, { "name", "Stand-in User" },
            { "email", "standin.user@example.com" }, { "age_range", new Dictionary<string, object> { { "min", 21 } } },
            { "gender", "female" }, { "location", new Dictionary<string, object> { { "id", "1" }, { "name", "Stand-in City" } } },
            { "birthday", "01/01/1990" }
        };

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            IsInitialized = true;
            Later(() => onInitComplete?.Invoke());
        }

        // The SDK answers asynchronously: callbacks run on the next frame.
        private static void Later(Action action)
        {
            Action once = null;
            once = () =>
            {
                EngineRunner.onFrame -= once;
                action();
            };
            EngineRunner.onFrame += once;
        }

        /// <summary>
        /// An empty body in this stub; the Facebook SDK logs an app activation event to Facebook's
        /// analytics here.
        /// </summary>
        public static void ActivateApp()
        {
        }

        /// <summary>
        /// No login dialog is shown in this stub. It always succeeds and grants every requested
        /// permission, while the SDK lets the user cancel or decline permissions.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            AccessToken.CurrentAccessToken = new AccessToken
            {
                UserId = UserId,
                TokenString = Guid.NewGuid().ToString("N"),
                Permissions = (permissions ?? Enumerable.Empty<string>()).ToList()
            };
            Debug.Log("Facebook: logged in as " + _user["name"] + " (" + string.Join(", ", AccessToken.CurrentAccessToken.Permissions) + ")");
            Result result = new Result(new Dictionary<string, object>
            {
                { "user_id", UserId }, { "access_token", AccessToken.CurrentAccessToken.TokenString },
                { "granted_permissions", AccessToken.CurrentAccessToken.Permissions.ToList<object>() }
            });
            Later(() => callback?.Invoke(result));
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// With a null callback this stub returns without doing anything, and formData is always
        /// ignored. The Facebook SDK still sends the request in that case. Queries are answered
        /// locally, and any path other than the user, picture or permissions gives an empty data
        /// list.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            if (callback == null)
            {
                return;
            }
            if (!IsLoggedIn)
            {
                Later(() => callback(Error("An active access token must be used to query information about the current user.")));
                return;
            }
            string[] parts = query.TrimStart('/').Split('?');
            string path = parts[0].TrimEnd('/');
            Dictionary<string, string> args = new Dictionary<string, string>();
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                string[] kv = pair.Split('=');
                args[kv[0]] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            if (path == "me")
            {
                path = UserId;
            }
            else if (path.StartsWith("me/"))
            {
                path = UserId + path.Substring(2);
            }
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (method == HttpMethod.DELETE)
            {
                data["success"] = true;
            }
            else if (path == UserId)
            {
                string fields = args.TryGetValue("fields", out string f) ? f : "id,name";
                foreach (string field in fields.Split(','))
                {
                    if (_user.TryGetValue(field, out object value))
                    {
                        data[field] = value;
                    }
                }
            }
            else if (path == UserId + "/picture")
            {
                string type = args.TryGetValue("type", out string t) ? t : "normal";
                int size = type == "large" ? 200 : type == "small" ? 50 : 100;
                data["data"] = new Dictionary<string, object>
                {
                    { "url", "http://localhost/facebook-standin/" + UserId + "/picture?type=" + type },
                    { "width", size }, { "height", size }, { "is_silhouette", false }
                };
            }
            else if (path == UserId + "/permissions")
            {
                data["data"] = AccessToken.CurrentAccessToken.Permissions
                    .Select(p => (object)new Dictionary<string, object> { { "permission", p }, { "status", "granted" } }).ToList();
            }
            else
            {
                data["data"] = new List<object>();
            }
            Later(() => callback(new Result(data)));
        }

        /// <summary>
        /// No share dialog is shown in this stub, and the share always succeeds with a post id. The
        /// SDK lets the user cancel instead.
        /// </summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null,
            FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("Facebook: shared " + contentURL + " \"" + contentTitle + "\"");
            Result result = new Result(new Dictionary<string, object> { { "postId", UserId + "_" + Hash(contentURL + contentTitle) } });
            Later(() => callback?.Invoke(result));
        }

        /// <summary>
        /// No request dialog is shown in this stub. "to" echoes the given ids, rather than the
        /// recipients a user would pick in the SDK.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null,
            int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Debug.Log("Facebook: app request \"" + title + "\": " + message);
            Result result = new Result(new Dictionary<string, object>
            {
                { "request", Hash(message + data + title).ToString() }, { "to", (to ?? Enumerable.Empty<string>()).ToList<object>() }
            });
            Later(() => callback?.Invoke(result));
        }

        /// <summary>
        /// Only writes to the Unity log here; the Facebook SDK sends the event to Facebook's
        /// analytics.
        /// </summary>
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            Debug.Log("Facebook: app event " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value : "")
                + (parameters != null ? " " + MiniJSON.Json.Serialize(parameters) : ""));
        }

        private static Result Error(string message)
        {
            return new Result(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", message } } } }, message);
        }

        private static uint Hash(string text)
        {
            uint h = 2166136261;
            foreach (char c in text ?? "")
            {
                h = (h ^ c) * 16777619;
            }
            return h;
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj);
        }
    }
}
