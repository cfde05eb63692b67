// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool _destroyed, _destroyPending;
        [NonSerialized] string _name;
        public virtual string name { get => _name; set => _name = value; }

        static bool IsNull(Object o) => (object)o == null || o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && _destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => EngineRunner.ScheduleDestroy(obj);
        public static void DontDestroyOnLoad(Object target) => EngineRunner.KeepOnLoad(target);
        public static T Instantiate<T>(T original) where T : Object => EngineRunner.Clone(original, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => EngineRunner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            EngineRunner.Clone(original, parent, worldPositionStays);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _active = true, _prefab, _keep, _queued;
        [NonSerialized] internal long _order;
        [NonSerialized] internal Transform _transform;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, while Unity gives a plain Transform to
            // objects that are not UI, so code that looks for a RectTransform finds one on every
            // object.
            _transform = new RectTransform { _go = this };
            _components.Add(_transform);
            EngineRunner.Created(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !_destroyed && (_transform._parent == null || _transform._parent._go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            EngineRunner.Refresh(this, true);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || type == typeof(RectTransform)) return _transform;
            Component c = (Component)Activator.CreateInstance(type);
            c._go = this;
            _components.Add(c);
            EngineRunner.Refresh(this, false);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components) if (c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in _components) if (c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go._components) if (c is T t) list.Add(t);
            foreach (Transform child in go._transform._children) Collect(child._go, includeInactive, list);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;
        public GameObject gameObject => _go;
        public Transform transform => _go._transform;
        public override string name { get => _go.name; set => _go.name = value; }
        public T GetComponent<T>() => _go.GetComponent<T>();
        public T[] GetComponents<T>() => _go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour) EngineRunner.Refresh(_go, false);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken, _onEnabled, _started;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => EngineRunner.StartRoutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = EngineRunner.FindRoutine(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return EngineRunner.StartRoutine(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }));
        }

        public void Invoke(string methodName, float time) => EngineRunner.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineRunner.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineRunner.CancelInvokes(this);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> _children = new List<Transform>();
        internal Vector3 _lp, _ls = Vector3.one;
        internal Quaternion _lr = Quaternion.identity;

        public Vector3 localPosition { get => _lp; set => _lp = value; }
        public Vector3 localScale { get => _ls; set => _ls = value; }
        public Quaternion localRotation { get => _lr; set => _lr = value; }
        public Vector3 lossyScale => _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls);
        public Vector3 position
        {
            // Position and lossyScale here only offset and scale by the parents and ignore
            // rotation, and a zero parent scale gives a local value of 0 on that axis; Unity also
            // applies the parents' rotation.
            get => _parent == null ? _lp : _parent.position + Vector3.Scale(_parent.lossyScale, _lp);
            set => _lp = _parent == null ? value : Div(value - _parent.position, _parent.lossyScale);
        }
        internal static float D(float a, float b) => b == 0 ? 0 : a / b;
        internal static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(D(a.x, b.x), D(a.y, b.y), D(a.z, b.z));

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(_children).GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == _parent) return;
            for (Transform t = p; t != null; t = t._parent)
                if (t == this) throw new InvalidOperationException("SetParent would make a loop");
            Vector3 pos = position, scale = lossyScale;
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                _ls = _parent == null ? scale : Div(scale, _parent.lossyScale);
            }
            EngineRunner.Refresh(_go, true);
        }
        /// <summary>
        /// Only direct children are matched, by exact name; Unity's Transform.Find also accepts a
        /// slash-separated path to deeper descendants.
        /// </summary>
        public Transform Find(string n)
        {
            foreach (Transform c in _children) if (c.name == n) return c;
            return null;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// anchoredPosition is simply the x and y of localPosition here, while Unity measures it
        /// from the anchors, so there it depends on the anchor and pivot settings.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(_lp.x, _lp.y);
            set => _lp = new Vector3(value.x, value.y, _lp.z);
        }
    }
}
