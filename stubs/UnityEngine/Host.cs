// The host's part, not Unity's API: the player loop that runs the game's scripts as the engine would
// (messages by reflection, coroutines, Invoke, end-of-frame Destroy, scenes, cloning), and the one small
// entry a driver (tests, player) uses to step frames, feed touches, set the screen, register scenes/assets,
// and pause or quit the app.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    internal class SceneData {
        public string name;
        public int buildIndex = -1;
        public bool loaded = true;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> wait;
        internal object awaited;
        internal int phase, frame;
        internal bool done;
    }

    public static class Host {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<SceneData> scenes = new List<SceneData>();
        internal static SceneData activeScene, dontDestroyScene;
        static readonly List<Component> all = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
        static readonly List<Action> pendingLoads = new List<Action>();
        static readonly Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        internal static readonly List<string> buildList = new List<string>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool buildingAsset;

        public static event Action FixedStepped;
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested { get; set; }

        static Host() { Reset(); }

        // ---- driver entry ----
        public static void Reset() {
            if (dontDestroyScene != null) foreach (var go in LiveObjects().ToArray()) if (go.transform.parent == null) DestroyNow(go);
            scenes.Clear(); all.Clear(); coroutines.Clear(); invokes.Clear(); doomed.Clear(); pendingLoads.Clear();
            builders.Clear(); assets.Clear(); buildList.Clear(); OpenedUrls.Clear(); QuitRequested = false;
            dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
            activeScene = new SceneData { name = "Untitled" };
            scenes.Add(activeScene);
            Time.Reset();
            Input.Reset();
            // Random is reseeded with 0 on every Reset, so draws repeat from run to run; Unity
            // starts from a different seed each launch.
            Random.InitState(0);
        }
        public static void RegisterScenes(params string[] names) { buildList.AddRange(names); }
        public static void OnSceneLoad(string name, Action<Scene> build) { builders[name] = build; }
        public static void RegisterAsset(string path, Object asset) { assets[path] = asset; }
        public static T Asset<T>(Func<T> build) {
            buildingAsset = true;
            try { return build(); } finally { buildingAsset = false; }
        }
        public static void SetScreen(int width, int height, float dpi) { Screen.width = width; Screen.height = height; Screen.dpi = dpi; }
        public static void Touch(int fingerId, Vector2 position) { Input.Feed(fingerId, position, false); }
        public static void Release(int fingerId) { Input.Feed(fingerId, Vector2.zero, true); }
        public static void LoadFirstScene(string name) { SceneManager.Load(name, LoadSceneMode.Single, null); }
        public static void Step(int frames = 1) { for (int i = 0; i < frames; i++) Frame(); }
        public static void Run(float seconds) { Step(Mathf.RoundToInt(seconds / FrameTime)); }
        // the app going to the background and back (OnApplicationPause), and quitting: OnApplicationQuit, then every object goes
        public static void Pause(bool paused) { foreach (var c in all.ToArray()) if (c.started && !c.destroyed && c.Live) Call(c, "OnApplicationPause", paused); }
        public static void Quit() {
            Broadcast("OnApplicationQuit");
            foreach (var go in LiveObjects().ToArray()) if (go.transform.parent == null) DestroyNow(go);
        }

        // ---- the loop ----
        static void Frame() {
            Time.BeginFrame();
            foreach (var load in pendingLoads.ToArray()) { pendingLoads.Remove(load); load(); }
            Input.BeginFrame();
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f) {
                Time.BeginFixed();
                RunStarts();
                Broadcast("FixedUpdate");
                Resume(1);
                FixedStepped?.Invoke();
                Time.EndFixed();
            }
            RunStarts();
            Broadcast("Update");
            RunInvokes();
            Resume(0);
            Broadcast("LateUpdate");
            Resume(2);
            foreach (var d in doomed.ToArray())
                if (d.time <= Time.time) { doomed.Remove(d); DestroyNow(d.obj); }
            all.RemoveAll(c => c.destroyed);
        }

        static void RunStarts() {
            foreach (var c in all.ToArray()) {
                if (c.started || !c.awoken || c.destroyed || !c.Live) continue;
                c.started = true;
                var m = Method(c.GetType(), "Start", 0);
                if (m == null) continue;
                var r = Invoke(c, m, null);
                if (r is IEnumerator e && c is MonoBehaviour mb) StartCoroutine(mb, e);
            }
        }

        static void Broadcast(string message) {
            foreach (var c in all.ToArray())
                if (c.started && !c.destroyed && c.Live) {
                    var m = Method(c.GetType(), message, 0);
                    if (m != null) Invoke(c, m, null);
                }
        }

        static object Invoke(object target, MethodInfo m, object[] args) {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static MethodInfo Method(Type type, string name, int args) {
            if (methods.TryGetValue((type, name, args), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethod);
            return methods[(type, name, args)] = m;
        }

        // calls a message on one object; true when it has a receiver
        internal static bool Call(object target, string name, object arg) {
            var m = arg != null ? Method(target.GetType(), name, 1) : null;
            if (m != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) { Invoke(target, m, new[] { arg }); return true; }
            m = Method(target.GetType(), name, 0);
            if (m == null) return false;
            var r = Invoke(target, m, null);
            if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            return true;
        }

        // ---- objects ----
        internal static Component Attach(GameObject go, Type type) {
            var c = (Component)Activator.CreateInstance(type, true);
            c.owner = go;
            Deserialize(c, 0);
            if (c is Transform t) go.transform = t;
            go.components.Add(c);
            if (!go.asset) all.Add(c);
            return c;
        }

        internal static void Register(GameObject go) {
            go.asset = buildingAsset;
            if (go.asset) return;
            Root(go, activeScene);
            go.lastActive = true;
        }

        internal static void Root(GameObject go, SceneData scene) {
            if (go.asset) return;
            go.sceneData = scene;
            if (!scene.roots.Contains(go)) scene.roots.Add(go);
        }
        internal static void Unroot(GameObject go) { go.sceneData?.roots.Remove(go); }
        internal static void MoveToScene(GameObject go, SceneData scene) { Unroot(go); Root(go, scene); }

        internal static IEnumerable<GameObject> Below(GameObject go, bool includeInactive) {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            yield return go;
            foreach (var c in go.transform.children.ToArray())
                foreach (var g in Below(c.gameObject, includeInactive)) yield return g;
        }

        internal static IEnumerable<GameObject> LiveObjects() {
            return scenes.Concat(new[] { dontDestroyScene }).Where(s => s.loaded).SelectMany(s => s.roots.ToArray())
                .SelectMany(g => Below(g, true)).Where(g => !g.destroyed);
        }

        internal static void Wake(Component c) {
            if (!c.owner.lastActive || c.awoken || c.owner.asset) return;
            c.awoken = true;
            Call(c, "Awake", null);
            if (!c.destroyed && (!(c is Behaviour b) || b.enabled)) Call(c, "OnEnable", null);
        }

        internal static void RefreshActivation(GameObject root) {
            foreach (var go in Below(root, true).ToArray()) {
                if (go.asset) continue;
                bool now = go.activeInHierarchy;
                if (now == go.lastActive) continue;
                go.lastActive = now;
                foreach (var c in go.components.ToArray()) {
                    if (c.destroyed) continue;
                    if (now) {
                        if (!c.awoken) Wake(c);
                        else if (!(c is Behaviour b) || b.enabled) Call(c, "OnEnable", null);
                    } else {
                        if (c.awoken && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable", null);
                        if (c is MonoBehaviour mb) StopCoroutines(mb, x => true);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay) {
            if (!doomed.Any(d => ReferenceEquals(d.obj, obj))) doomed.Add((obj, Time.time + delay));
        }

        public static void DestroyNow(Object obj) {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            // A Transform stands for its whole GameObject here, which is then destroyed with its
            // children and components; Unity refuses to destroy a Transform and logs an error
            // instead.
            if (obj is Transform tr) obj = tr.gameObject;
            if (obj is GameObject go) {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) Kill(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else Unroot(go);
                go.destroyed = true;
            } else if (obj is Component comp) {
                Kill(comp);
                comp.owner.components.Remove(comp);
            } else obj.destroyed = true;
        }

        static void Kill(Component c) {
            if (c.destroyed) return;
            if (c.awoken && c.owner.lastActive && (!(c is Behaviour b) || b.enabled)) Call(c, "OnDisable", null);
            if (c.awoken) Call(c, "OnDestroy", null);
            if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); CancelInvoke(mb, null); }
            c.destroyed = true;
        }

        // ---- cloning (Instantiate) ----
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null) {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<Object, Object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = buildingAsset;
            buildingAsset = true;
            var clone = CloneTree(srcGo, map);
            buildingAsset = wasBuilding;
            foreach (var pair in map) if (!(pair.Key is GameObject)) CopyFields(pair.Key, pair.Value, map);
            clone.name = srcGo.name + "(Clone)";
            var t = clone.transform;
            if (parent != null) t.SetParent(parent, worldStays);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            if (!wasBuilding) {
                foreach (var g in Below(clone, true)) { g.asset = false; all.AddRange(g.components); }
                if (parent == null) Root(clone, activeScene);
                RefreshActivation(clone);
            }
            return original is Component oc ? map[oc] : clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map) {
            var go = new GameObject(src.name, src.transform.GetType());
            map[src] = go;
            go.layer = src.layer; go.tag = src.tag; go.isStatic = src.isStatic;
            go.self = src.self;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = Attach(go, c.GetType());
            foreach (var child in src.transform.children) {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.parentRef = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
            for (var t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
                bool stub = IsStub(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsNotSerialized || f.IsInitOnly && !stub) continue;
                    if (!stub && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!stub && !Serializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, stub));
                }
            }
        }

        static readonly HashSet<string> standIns = new HashSet<string> { "UnityEngine", "Rendering", "Physics", "UI", "Libraries", "Plugins", "Services" };
        // as Unity's serializer leaves them: serialized strings, arrays, lists and [Serializable] classes are never null
        static void Deserialize(object o, int depth) {
            // Nested serializable classes are filled only down to depth 7 here; Unity's serializer
            // goes down to a depth of 10.
            for (var t = o.GetType(); t != null && !IsStub(t) && depth < 7; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    var ft = f.FieldType;
                    if (f.GetValue(o) != null || f.IsNotSerialized || f.IsInitOnly || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || !Serializable(ft)) continue;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract) {
                        var v = ft.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(ft) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(ft);
                        Deserialize(v, depth + 1);
                        f.SetValue(o, v);
                    }
                }
        }

        static bool IsStub(Type t) { return standIns.Contains(t.Assembly.GetName().Name); }

        static bool Serializable(Type t) {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return IsStub(t) && t.IsValueType || t.IsSerializable;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool stub) {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            if (v is Array a) {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, stub), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in list) nl.Add(CopyValue(x, map, stub));
                return nl;
            }
            if (t.IsValueType && IsStub(t)) return v;
            if (!t.IsSerializable && !IsStub(t)) return v;
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null && !t.IsValueType) return v;
            var copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            var co = new Coroutine { owner = owner };
            // A null routine gives back an idle Coroutine that is never marked done, so a
            // coroutine yielding it waits forever; Unity throws a NullReferenceException instead.
            if (routine == null) return co;
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which) {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner && which(c)).ToArray()) { c.done = true; coroutines.Remove(c); }
        }

        static void Resume(int phase) {
            foreach (var co in coroutines.ToArray()) {
                if (co.done || co.phase != phase || co.frame == Time.frameCount && phase == 0 && co.wait == null) continue;
                if (co.owner == null) { co.done = true; coroutines.Remove(co); continue; }
                if (co.wait != null && !co.wait()) continue;
                Advance(co);
            }
        }

        static void Advance(Coroutine co) {
            while (co.stack.Count > 0) {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); break; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                co.phase = 0; co.wait = null; co.awaited = null; co.frame = Time.frameCount;
                var y = top.Current;
                if (y is WaitForSeconds ws) { float until = Time.time + ws.seconds; co.wait = () => Time.time >= until; }
                else if (y is WaitForFixedUpdate) co.phase = 1;
                else if (y is WaitForEndOfFrame) co.phase = 2;
                else if (y is Coroutine inner) { co.awaited = inner; co.wait = () => inner.done; }
                else if (y is CustomYieldInstruction cy) co.wait = () => !cy.keepWaiting;
                else if (y is AsyncOperation op) { co.awaited = op; co.wait = () => op.isDone; }
                else if (y is IEnumerator e) { co.stack.Push(e); continue; }
                return;
            }
            co.done = true;
            coroutines.Remove(co);
            Continue(co);
        }

        // what a coroutine waits on (another coroutine, an async operation) is done: as in the engine, it goes on at once
        internal static void Continue(object awaited) {
            foreach (var co in coroutines.ToArray()) if (!co.done && co.awaited == awaited && co.owner != null) Advance(co);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float time) { invokes.Add((owner, method, Time.time + time)); }
        internal static void CancelInvoke(MonoBehaviour owner, string method) { invokes.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method)); }
        static void RunInvokes() {
            foreach (var i in invokes.ToArray()) {
                if (i.time > Time.time + 1e-5f || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                if (i.owner == null) continue;
                if (!Call(i.owner, i.method, null)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // ---- scenes ----
        internal static SceneData LoadNow(string name) {
            var s = new SceneData { name = name, buildIndex = buildList.IndexOf(name) };
            scenes.Add(s);
            var was = activeScene;
            activeScene = s;
            if (builders.TryGetValue(name, out var build)) build(new Scene(s));
            activeScene = was ?? s;
            return s;
        }

        internal static void UnloadNow(SceneData s) {
            foreach (var go in s.roots.ToArray()) DestroyNow(go);
            s.loaded = false;
            scenes.Remove(s);
            if (activeScene == s) activeScene = scenes.FirstOrDefault();
        }

        internal static void Queue(Action load) { pendingLoads.Add(load); }
    }
}
