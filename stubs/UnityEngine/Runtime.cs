// Stand-in for the Unity engine's runtime services (Time, Screen, Input, Application, SystemInfo, Debug,
// PlayerPrefs, Resources, LayerMask, JsonUtility, Gizmos, yield instructions, attributes, UnityEvent):
// written from what this game's scripts call, not the engine's source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine {
    public static class Time {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// This advances only when a frame begins, by the host's frame time, so it holds still
        /// within a frame, whereas Unity reads it from the real clock on each call.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        static float frameDelta;

        internal static void Reset() { time = unscaledTime = fixedTime = deltaTime = unscaledDeltaTime = 0f; frameCount = 0; timeScale = 1f; }
        internal static void BeginFrame() {
            frameCount++;
            unscaledDeltaTime = Host.FrameTime;
            unscaledTime += unscaledDeltaTime;
            deltaTime = frameDelta = Host.FrameTime * timeScale;
            time += deltaTime;
        }
        /// <summary>
        /// Only deltaTime switches during a fixed step here, and Time.time keeps the frame's value,
        /// whereas Unity's Time.time returns fixedTime inside FixedUpdate.
        /// </summary>
        internal static void BeginFixed() { fixedTime += fixedDeltaTime; deltaTime = fixedDeltaTime; }
        internal static void EndFixed() { deltaTime = frameDelta; }
    }

    public static class Screen {
        /// <summary>
        /// The screen size and density are fixed values unless the host sets them, whereas Unity
        /// reports the real display.
        /// </summary>
        public static int width { get; internal set; } = 2048;
        public static int height { get; internal set; } = 1536;
        public static float dpi { get; internal set; } = 264f;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input {
        static readonly Dictionary<int, Vector2?> fed = new Dictionary<int, Vector2?>();
        static readonly List<Touch> current = new List<Touch>();

        public static bool multiTouchEnabled { get; set; } = true;
        public static Touch[] touches { get { return current.ToArray(); } }
        public static int touchCount { get { return current.Count; } }
        public static Vector3 mousePosition { get; private set; }

        internal static void Reset() { fed.Clear(); current.Clear(); mousePosition = Vector3.zero; }
        // a touch fed by the driver: down/move at a position, or released
        internal static void Feed(int id, Vector2 position, bool release) { fed[id] = release ? (Vector2?)null : position; }

        internal static void BeginFrame() {
            current.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
            for (int i = 0; i < current.Count; i++) {
                var t = current[i];
                if (fed.TryGetValue(t.fingerId, out var p)) {
                    fed.Remove(t.fingerId);
                    if (p == null) { t.phase = TouchPhase.Ended; t.deltaPosition = Vector2.zero; }
                    else { t.deltaPosition = p.Value - t.position; t.position = p.Value; t.phase = t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved; }
                } else { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; }
                t.deltaTime = Time.deltaTime;
                current[i] = t;
            }
            foreach (var f in fed.Where(f => f.Value != null).ToArray()) {
                if (!multiTouchEnabled && current.Count > 0) continue;
                current.Add(new Touch { fingerId = f.Key, position = f.Value.Value, rawPosition = f.Value.Value, phase = TouchPhase.Began, tapCount = 1, deltaTime = Time.deltaTime });
                fed.Remove(f.Key);
            }
            foreach (var f in fed.Where(f => f.Value == null).ToArray()) fed.Remove(f.Key);
            if (current.Count > 0) mousePosition = current[0].position;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        // settings: UNITY_PLATFORM (a RuntimePlatform name), UNITY_LANGUAGE (a SystemLanguage name), UNITY_DATA (a folder)
        public static RuntimePlatform platform { get; set; } = Setting("UNITY_PLATFORM", RuntimePlatform.Android);
        public static SystemLanguage systemLanguage { get; set; } = Setting("UNITY_LANGUAGE", SystemLanguage.English);
        public static string identifier { get { return "com.game.standin"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath {
            get {
                // The folder comes from UNITY_DATA, or else a folder under the temp path, and is
                // created on every read, whereas Unity picks a location per platform.
                var dir = Environment.GetEnvironmentVariable("UNITY_DATA") ?? Path.Combine(Path.GetTempPath(), "unity-standin");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
        /// <summary>
        /// Nothing is opened here: the URL is only recorded on the host and logged.
        /// </summary>
        public static void OpenURL(string url) { Host.OpenedUrls.Add(url); Debug.Log("OpenURL: " + url); }
        /// <summary>
        /// This only raises the host's flag, and nothing here ends the program, unlike Unity in a
        /// built player.
        /// </summary>
        public static void Quit() { Host.QuitRequested = true; }

        static T Setting<T>(string name, T fallback) where T : struct {
            return Enum.TryParse(Environment.GetEnvironmentVariable(name), out T v) ? v : fallback;
        }
        internal static void Log(string message, string trace, LogType type) {
            Console.WriteLine(message);
            logMessageReceived?.Invoke(message, trace, type);
        }
    }

    public static class SystemInfo {
        public static string deviceModel { get { return Environment.GetEnvironmentVariable("UNITY_DEVICE_MODEL") ?? Environment.MachineName; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    // Android's Java bridge: there is no Java VM here, so every call answers null or default.
    public class AndroidJavaObject : IDisposable {
        public AndroidJavaObject(string className, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, ARGB2101010, DefaultHDR, ARGB64, ARGBFloat, RGFloat, RGHalf, RFloat, RHalf, R8 }

    public static class Debug {
        /// <summary>
        /// Messages reach logMessageReceived with an empty stack trace, whereas Unity passes the
        /// caller's trace when stack trace logging is on.
        /// </summary>
        public static void Log(object message) { Application.Log(Text(message), "", LogType.Log); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Application.Log(Text(message), "", LogType.Warning); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Application.Log(Text(message), "", LogType.Error); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception e) { Application.Log(e.ToString(), e.StackTrace, LogType.Exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public static class Gizmos {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class PlayerPrefs {
        static Dictionary<string, string> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
        static Dictionary<string, string> Values {
            get {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return values;
            }
        }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && int.TryParse(v, out var i) ? i : defaultValue; }
        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
        /// <summary>
        /// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
    }

    public static class Resources {
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        // a registered asset, or else a blank placeholder of the asked type named after the path
        public static Object Load(string path, Type type) {
            if (Host.assets.TryGetValue(path, out var a)) {
                if (type.IsInstanceOfType(a)) return a;
                if (a is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            }
            // This runs when the path has no registered asset, or one of another kind. Unity's
            // Load returns null there, but this stub builds a placeholder and stores it under the
            // path, replacing any earlier entry.
            var name = path.Substring(path.LastIndexOf('/') + 1);
            var t = type == typeof(Object) ? typeof(GameObject) : type;
            Object blank;
            if (typeof(Component).IsAssignableFrom(t))
                blank = Host.Asset(() => new GameObject(name).AddComponent(t));
            else if (t == typeof(GameObject)) blank = Host.Asset(() => new GameObject(name));
            else if (t.IsAbstract) return null;
            else blank = (Object)Activator.CreateInstance(t, true);
            blank.name = name;
            Host.assets[path] = blank;
            return blank;
        }
        public static T[] LoadAll<T>(string path) where T : Object {
            return Host.assets.Where(p => p.Key.StartsWith(path) && p.Value is T).Select(p => (T)p.Value).ToArray();
        }
        /// <summary>
        /// The request is already done when it is returned, with its asset loaded synchronously,
        /// whereas Unity usually finishes it on a later frame.
        /// </summary>
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load<T>(path)); }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.SetDone(); return op; }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Host.assets.Values.Where(type.IsInstanceOfType).Concat(Object.FindObjectsOfType(type)).Distinct().ToArray(); }
    }

    public class ResourceRequest : AsyncOperation {
        public Object asset { get; }
        internal ResourceRequest(Object asset) { this.asset = asset; SetDone(); }
    }

    public class AsyncOperation : YieldInstruction {
        public bool isDone { get; private set; }
        public float progress { get; protected set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// This is a plain event, so a handler added after SetDone never runs. ResourceRequest
        /// calls SetDone in its constructor, before anyone can subscribe. Unity instead calls a
        /// handler added after completion at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        protected internal void SetDone() { isDone = true; progress = 1f; completed?.Invoke(this); Host.Continue(this); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public struct LayerMask {
        // the project's layers: Unity's built-in ones, then each new name gets the next free index from 8
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
        public static int NameToLayer(string layerName) {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            // An unknown name takes the next free index here, up to 32 entries, so GetMask
            // registers names too, whereas Unity returns -1 for a layer not defined in the
            // project.
            if (names.Count >= 32) return -1;
            names.Add(layerName);
            return names.Count - 1;
        }
        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Count ? names[layer] : ""; }
        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public static class JsonUtility {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        // a malformed text throws ArgumentException, as Unity's parser does
        public static T FromJson<T>(string json) {
            try { return JsonSerializer.Deserialize<T>(json, options); } catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public class TextAreaAttribute : PropertyAttribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        internal readonly Type[] types;
        public RequireComponent(params Type[] requiredComponents) { types = requiredComponents; }
    }
    public sealed class ExecuteInEditMode : Attribute { }
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } public AddComponentMenu(string menuName, int order) { } }
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase {
        [NonSerialized] protected readonly List<Delegate> listeners = new List<Delegate>();
        public void RemoveAllListeners() { listeners.Clear(); }
    }
    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction l in listeners.ToArray()) l(); }
    }
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in listeners.ToArray()) l(arg0); }
    }
}

namespace UnityEngine.Profiling {
    public static class Profiler {
        public static long GetRuntimeMemorySizeLong(Object o) { return 0; }
    }
}
