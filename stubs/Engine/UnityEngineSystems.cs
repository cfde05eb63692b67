// Stand-in for Unity's runtime services: Time, Debug, Screen, Application, PlayerPrefs, Input, GUI, Physics2D, LayerMask, scenes, Social, attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static bool enabled = true;
        static void Write(string prefix, object message) { if (enabled) Console.WriteLine(prefix + message); }
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, assignable sizes; Unity's Screen.width and height report the real
        /// screen and cannot be assigned.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        public static int targetFrameRate = -1;
        /// <summary>
        /// Always Android here, whatever the host; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static string lastOpenedURL, lastExternalCall;
        /// <summary>
        /// Opens nothing and only records and prints the URL, unlike Unity.
        /// </summary>
        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Console.WriteLine("Application.OpenURL: " + url);
        }
        public static void Quit()
        {
            EngineRunner.quitRequested = true;
            Console.WriteLine("Application.Quit");
        }
        public static void ExternalCall(string functionName, params object[] args)
        {
            lastExternalCall = functionName + "(" + string.Join(", ", args ?? new object[0]) + ")";
            Console.WriteLine("Application.ExternalCall: " + lastExternalCall);
        }
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }
        static string _path = "playerprefs.json";
        static Store _store;

        public static string filePath { get => _path; set { _path = value; _store = null; } }

        static Store S
        {
            get
            {
                if (_store == null)
                    _store = File.Exists(_path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(_path)) ?? new Store() : new Store();
                return _store;
            }
        }

        static void Save() => File.WriteAllText(_path, JsonSerializer.Serialize(S, new JsonSerializerOptions { WriteIndented = true }));
        static void Remove(string key) { S.ints.Remove(key); S.strings.Remove(key); }

        public static int GetInt(string key, int defaultValue = 0) => S.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => S.strings.TryGetValue(key, out string v) ? v : defaultValue;
        /// <summary>
        /// Each Set rewrites the JSON file at once; Unity holds changes in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { Remove(key); S.ints[key] = value; Save(); }
        public static void SetString(string key, string value) { Remove(key); S.strings[key] = value; Save(); }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        static HashSet<KeyCode> _next = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>();
        /// <summary>
        /// Keys come only from SimulateKeyDown: a key added now is reported by GetKeyDown after the
        /// next NextFrame and for that frame only, whereas Unity reads real input.
        /// </summary>
        public static void SimulateKeyDown(KeyCode key) => _next.Add(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        internal static void NextFrame() { _down = _next; _next = new HashSet<KeyCode>(); }
        internal static void Clear() { _down.Clear(); _next.Clear(); }
    }

    public static class GUI
    {
        static string _lastText;
        public static void Label(Rect position, string text) { _lastText = text; }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> _layers = new Dictionary<string, int>
        { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            // An unknown name is given the next free layer from 8 up (8 for the first, 9 for the
            // next) or -1 past 31; Unity returns -1 for any undefined name.
            if (!_layers.TryGetValue(layerName, out int layer))
            {
                layer = Math.Max(7, _layers.Values.Max()) + 1;
                if (layer > 31) return -1;
                _layers[layerName] = layer;
            }
            return layer;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point) => OverlapPointAll(point, -1);
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) =>
            OverlapPointAll(point, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask, float minDepth, float maxDepth)
        {
            List<Collider2D> hits = new List<Collider2D>();
            foreach (GameObject go in EngineRunner.LiveObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go._components)
                {
                    // Only enabled BoxCollider2D components are tested, as axis-aligned boxes that
                    // ignore rotation; Unity checks every 2D collider shape with its rotation.
                    if (!(c is BoxCollider2D box) || !box.enabled) continue;
                    Vector3 pos = go.transform.position, scale = go.transform.lossyScale;
                    if (pos.z < minDepth || pos.z > maxDepth) continue;
                    float cx = pos.x + box.offset.x * scale.x, cy = pos.y + box.offset.y * scale.y;
                    float hx = Math.Abs(box.size.x * scale.x) / 2, hy = Math.Abs(box.size.y * scale.y) / 2;
                    if (Math.Abs(point.x - cx) <= hx && Math.Abs(point.y - cy) <= hy) hits.Add(box);
                }
            }
            return hits.OrderBy(h => h.transform.position.z).ToArray();
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string _scene;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class Social
    {
        static ISocialPlatform _active;
        public static ISocialPlatform Active { get => _active ??= new LocalSocialPlatform(); set => _active = value; }
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);

        class LocalSocialPlatform : ISocialPlatform
        {
            public void ReportScore(long score, string board, Action<bool> callback)
            {
                Console.WriteLine("Social.ReportScore: " + score + " to " + board);
                callback?.Invoke(true);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation { _scene = sceneName };
            EngineRunner._sceneOp = op;
            return op;
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ISocialPlatform
    {
        void ReportScore(long score, string board, Action<bool> callback);
    }
}

namespace UnityEngine.Networking
{
    internal static class NamespaceAnchor { }
}
