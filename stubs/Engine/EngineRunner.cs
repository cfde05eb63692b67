// Stand-in for Unity's player loop and scene loading: frames, lifecycle calls, coroutines, Invoke, Destroy, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineRunner
    {
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static List<GameObject> _all = new List<GameObject>();
        static List<GameObject> _pending = new List<GameObject>();
        static List<Coroutine> _routines = new List<Coroutine>();
        static List<InvokeTimer> _invokes = new List<InvokeTimer>();
        static List<Object> _destroys = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static int _suspend;
        static long _created;
        internal static AsyncOperation _sceneOp;

        public static event Action onFrame;
        public static bool isBuilding { get; private set; }
        public static bool quitRequested;
        public static string activeSceneName;

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;

        public static void LoadScene(string name)
        {
            if (!_scenes.TryGetValue(name, out Action build)) throw new ArgumentException("Scene '" + name + "' is not registered");
            foreach (GameObject go in GetRootObjects())
                if (!go._keep) DestroyNow(go);
            activeSceneName = name;
            isBuilding = true;
            _suspend++;
            try { build(); }
            finally { isBuilding = false; Resume(); }
        }

        public static void MarkPrefab(GameObject root)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
            {
                t._go._prefab = true;
                _all.Remove(t._go);
                _pending.Remove(t._go);
            }
        }

        public static List<GameObject> GetRootObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in _all)
                if (!go._destroyed && go._transform._parent == null) roots.Add(go);
            return roots;
        }

        internal static List<GameObject> LiveObjects() => _all.FindAll(go => !go._destroyed);

        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.NextFrame();
            // An async scene load's progress rises by a fixed 0.3 per frame, whatever the scene,
            // and stops at 0.9. It then stays at 0.9 until allowSceneActivation is set, as in
            // Unity.
            if (_sceneOp != null && _sceneOp.progress < 0.9f) _sceneOp.progress = Math.Min(0.9f, _sceneOp.progress + 0.3f);

            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour mb in behaviours)
                if (!mb._started && Running(mb))
                {
                    mb._started = true;
                    Call(mb, "Start");
                }
            // This loop sends only Start, Update and OnGUI. Unity also sends FixedUpdate and
            // LateUpdate every frame, and no behaviour ever gets them here.
            foreach (MonoBehaviour mb in behaviours)
                if (mb._started && Running(mb)) Call(mb, "Update");

            foreach (Coroutine c in _routines.ToArray())
            {
                if (c._owner == null) c._done = true;
                if (!c._done && !c._atEndOfFrame && c._frame < Time.frameCount && !c.Waiting()) c.Step();
            }
            _routines.RemoveAll(c => c._done);

            foreach (InvokeTimer t in _invokes.ToArray())
            {
                if (t.done || Time.time < t.at || t.frame >= Time.frameCount) continue;
                if (t.owner == null) { t.done = true; continue; }
                if (t.rate > 0) t.at += t.rate; else t.done = true;
                Call(t.owner, t.method);
            }
            _invokes.RemoveAll(t => t.done);

            if (onFrame != null)
                foreach (Action a in onFrame.GetInvocationList())
                    try { a(); } catch (Exception e) { Report(e); }

            // OnGUI is called once per frame here, while Unity calls it once for each GUI event,
            // which means at least a layout pass and a repaint pass per frame.
            foreach (MonoBehaviour mb in Behaviours())
                if (mb._started && Running(mb)) Call(mb, "OnGUI");

            foreach (Coroutine c in _routines.ToArray())
                if (!c._done && c._atEndOfFrame)
                {
                    c._atEndOfFrame = false;
                    if (c._owner != null) c.Step(); else c._done = true;
                }
            _routines.RemoveAll(c => c._done);

            List<Object> destroys = _destroys;
            _destroys = new List<Object>();
            foreach (Object d in destroys) DestroyNow(d);
            _all.RemoveAll(go => go._destroyed);

            AsyncOperation op = _sceneOp;
            if (op != null && op.allowSceneActivation && op.progress >= 0.9f)
            {
                _sceneOp = null;
                LoadScene(op._scene);
                op.progress = 1;
                op.isDone = true;
            }
        }

        public static void ResetAll()
        {
            foreach (GameObject go in GetRootObjects()) DestroyNow(go);
            _all = new List<GameObject>();
            _pending = new List<GameObject>();
            _routines = new List<Coroutine>();
            _invokes = new List<InvokeTimer>();
            _destroys = new List<Object>();
            _sceneOp = null;
            _suspend = 0;
            isBuilding = false;
            quitRequested = false;
            activeSceneName = null;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1;
            Time.frameCount = 0;
            Input.Clear();
        }

        static bool Running(MonoBehaviour mb) => mb._onEnabled && !mb._destroyed && mb._go.activeInHierarchy;

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in _all)
                if (!go._destroyed)
                    foreach (Component c in go._components)
                        if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            if (!_methods.TryGetValue((type, name), out MethodInfo m))
                _methods[(type, name)] = m = Find(type, name, mi => mi.GetParameters().Length == 0);
            return m;
        }

        internal static MethodInfo FindRoutine(Type type, string name) =>
            Find(type, name, mi => mi.GetParameters().Length <= 1 && typeof(IEnumerator).IsAssignableFrom(mi.ReturnType));

        static MethodInfo Find(Type type, string name, Predicate<MethodInfo> fits)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && fits(mi)) return mi;
            return null;
        }

        internal static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }

        /// <summary>
        /// Exceptions from messages, coroutines and onFrame handlers are written to Console.Error
        /// rather than to Unity's console log. As in Unity, the loop then goes on with the next
        /// call.
        /// </summary>
        internal static void Report(Exception e) => Console.Error.WriteLine("Exception: " + e);

        internal static void Created(GameObject go)
        {
            go._order = ++_created;
            _all.Add(go);
            if (_suspend > 0) { go._queued = true; _pending.Add(go); }
        }

        internal static void Refresh(GameObject go, bool recursive)
        {
            if (go._prefab || go._destroyed) return;
            if (_suspend > 0)
            {
                if (!go._queued) { go._queued = true; _pending.Add(go); }
            }
            else
            {
                foreach (Component c in go._components.ToArray())
                    if (c is MonoBehaviour mb) Sync(mb);
            }
            if (recursive)
                foreach (Transform t in go._transform._children.ToArray()) Refresh(t._go, true);
        }

        static void Sync(MonoBehaviour mb)
        {
            GameObject go = mb._go;
            if (mb._destroyed || go._destroyed || go._prefab) return;
            if (!mb._awoken && go.activeInHierarchy)
            {
                mb._awoken = true;
                Call(mb, "Awake");
            }
            bool want = mb._enabled && !mb._destroyed && go.activeInHierarchy && mb._awoken;
            if (want && !mb._onEnabled)
            {
                mb._onEnabled = true;
                Call(mb, "OnEnable");
            }
            else if (!want && mb._onEnabled)
            {
                mb._onEnabled = false;
                if (!go.activeInHierarchy) StopRoutines(mb);
                Call(mb, "OnDisable");
            }
        }

        static void Resume()
        {
            if (--_suspend > 0) return;
            List<GameObject> list = _pending;
            _pending = new List<GameObject>();
            list.Sort((a, b) => a._order.CompareTo(b._order));
            foreach (GameObject go in list) { go._queued = false; Refresh(go, false); }
        }

        internal static void KeepOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?._go;
            if (go == null) return;
            if (go._transform._parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go._keep = true;
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (obj == null || obj._destroyPending) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
            obj._destroyPending = true;
            _destroys.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is Component comp)
            {
                comp._go._components.Remove(comp);
                if (comp is MonoBehaviour mb) EndBehaviour(mb);
                comp._destroyed = true;
                return;
            }
            if (!(obj is GameObject go)) { obj._destroyed = true; return; }
            List<GameObject> tree = new List<GameObject>();
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) tree.Add(t._go);
            foreach (GameObject g in tree)
                foreach (Component c in g._components.ToArray())
                    if (c is MonoBehaviour mb) EndBehaviour(mb);
            go._transform._parent?._children.Remove(go._transform);
            go._transform._parent = null;
            foreach (GameObject g in tree)
            {
                g._destroyed = true;
                foreach (Component c in g._components) c._destroyed = true;
            }
        }

        static void EndBehaviour(MonoBehaviour mb)
        {
            StopRoutines(mb);
            CancelInvokes(mb);
            if (mb._go._prefab) return;
            if (mb._onEnabled) { mb._onEnabled = false; Call(mb, "OnDisable"); }
            if (mb._awoken) Call(mb, "OnDestroy");
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (owner._destroyed || !owner._go.activeInHierarchy || owner._go._prefab)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(owner, routine);
            _routines.Add(c);
            c.Step();
            return c;
        }

        static void StopRoutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in _routines)
                if (c._owner == owner) c._done = true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            if (FindMethod(owner.GetType(), method) == null) { Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called."); return; }
            _invokes.Add(new InvokeTimer { owner = owner, method = method, at = Time.time + time, rate = rate, frame = Time.frameCount });
        }

        internal static void CancelInvokes(MonoBehaviour owner)
        {
            foreach (InvokeTimer t in _invokes)
                if (t.owner == owner) t.done = true;
        }

        class InvokeTimer
        {
            public MonoBehaviour owner;
            public string method;
            public float at, rate;
            public int frame;
            public bool done;
        }

        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?._go;
            // Only GameObjects and components can be cloned in this stub. Unity's Instantiate also
            // copies other Objects, such as ScriptableObjects, which this stub rejects with
            // NotSupportedException.
            if (src == null) throw new NotSupportedException("Instantiate of " + original.GetType().Name);
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            _suspend++;
            GameObject copy;
            try
            {
                copy = CloneTree(src, map, pairs);
                foreach ((Component s, Component d) in pairs) CopyFields(s, d, map);
                copy.name = src.name + "(Clone)";
                Transform ct = copy._transform, st = src._transform;
                if (parent != null)
                {
                    ct._parent = parent;
                    parent._children.Add(ct);
                    if (worldPositionStays)
                    {
                        ct.position = st.position;
                        ct._ls = Transform.Div(st.lossyScale, parent.lossyScale);
                    }
                }
                else
                {
                    ct._lp = st.position;
                    ct._ls = st.lossyScale;
                }
            }
            finally { Resume(); }
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject dst = new GameObject(src.name) { layer = src.layer, _active = src._active };
            map[src] = dst;
            foreach (Component c in src._components)
            {
                Component d = c is Transform ? dst._transform : (Component)Activator.CreateInstance(c.GetType());
                if (d != dst._transform)
                {
                    d._go = dst;
                    dst._components.Add(d);
                }
                map[c] = d;
                pairs.Add((c, d));
            }
            foreach (Transform child in src._transform._children)
            {
                GameObject cd = CloneTree(child._go, map, pairs);
                cd._transform._parent = dst._transform;
                dst._transform._children.Add(cd._transform);
            }
            return dst;
        }

        static readonly object Skip = new object();

        static readonly Dictionary<Type, List<(FieldInfo, bool)>> _fields = new Dictionary<Type, List<(FieldInfo, bool)>>();

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            if (!_fields.TryGetValue(src.GetType(), out List<(FieldInfo, bool)> fields))
            {
                fields = new List<(FieldInfo, bool)>();
                for (Type t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(EngineRunner).Assembly;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsDefined(typeof(NonSerializedAttribute)) && (engine || !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                            && !typeof(Delegate).IsAssignableFrom(f.FieldType)))
                            fields.Add((f, engine));
                }
                _fields[src.GetType()] = fields;
            }
            foreach ((FieldInfo f, bool engine) in fields)
            {
                object v = CopyValue(f.GetValue(src), map, engine);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool engine)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type vt = v.GetType();
            if (vt.IsValueType || v is string) return v;
            if (v is Delegate d)
            {
                if (!engine) return Skip;
                Delegate result = null;
                foreach (Delegate part in d.GetInvocationList())
                    result = Delegate.Combine(result, part.Target is Object tg && map.TryGetValue(tg, out object mt)
                        ? Delegate.CreateDelegate(part.GetType(), mt, part.Method) : part);
                return result;
            }
            // Plain objects that were already copied are reused through map, so two fields that
            // share one instance still share one copy, and cycles end. Unity's serializer instead
            // copies each such field of a plain serializable class inline, so shared references
            // are not kept.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a)
            {
                Array na = Array.CreateInstance(vt.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) { object e = CopyValue(a.GetValue(i), map, engine); if (e != Skip) na.SetValue(e, i); }
                return na;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(vt);
                map[v] = nl;
                foreach (object e in (IList)v) { object c = CopyValue(e, map, engine); nl.Add(c == Skip ? null : c); }
                return nl;
            }
            if (v is IDictionary) return Skip;
            if (engine && vt.Assembly == typeof(EngineRunner).Assembly || vt.IsDefined(typeof(SerializableAttribute), false) && vt.Assembly != typeof(object).Assembly)
            {
                object n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
                ConstructorInfo ctor = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                ctor?.Invoke(n, null);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return engine ? v : Skip;
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        readonly IEnumerator _root;
        internal bool _done, _atEndOfFrame;
        internal int _frame;
        object _wait;
        float _until;
        Coroutine _waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator root) { _owner = owner; _root = root; }

        internal bool Waiting()
        {
            switch (_wait)
            {
                case WaitForSeconds w: return Time.time < _until;
                case Coroutine c: return !c._done;
                case CustomYieldInstruction y: return y.keepWaiting;
                case AsyncOperation op: return !op.isDone;
                default: return false;
            }
        }

        internal void Step()
        {
            _wait = null;
            if (_done) return;
            _frame = Time.frameCount;
            bool more;
            try { more = _root.MoveNext(); }
            catch (Exception e) { _done = true; EngineRunner.Report(e); return; }
            if (!more)
            {
                _done = true;
                if (_waiter != null && _waiter._wait == this && !_waiter._done) _waiter.Step();
                return;
            }
            object y = _root.Current;
            if (y is IEnumerator nested && !(y is CustomYieldInstruction)) y = EngineRunner.StartRoutine(_owner, nested);
            if (y is Coroutine child) child._waiter = this;
            if (y is WaitForSeconds w) _until = Time.time + w._seconds;
            if (y is WaitForEndOfFrame) _atEndOfFrame = true;
            _wait = y;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }
}
