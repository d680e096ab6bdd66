// Stand-in for the Unity engine, not the engine itself: a plain object model (objects, game
// objects, components, Unity's null check, Instantiate and Destroy), a frame loop and coroutines,
// so that the plug-in runs without Unity. Written from the plug-in's own calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get => m_name; set => m_name = value; }

        // Unity's null check: a destroyed object equals null and is false.
        private static bool Compare(Object a, Object b)
        {
            if (a is null) return b is null || b.m_destroyed;
            if (b is null) return a.m_destroyed;
            return ReferenceEquals(a, b);
        }
        public static implicit operator bool(Object o) => !Compare(o, null);
        public static bool operator ==(Object a, Object b) => Compare(a, b);
        public static bool operator !=(Object a, Object b) => !Compare(a, b);
        public override bool Equals(object other) => (other is null || other is Object) && Compare(this, other as Object);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        /// <summary>
        /// Destruction happens at once here, while Unity delays it until the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj) obj.OnDestroyed();
        }
        internal virtual void OnDestroyed() => m_destroyed = true;

        /// Copies the whole hierarchy of the original with its components; references that point
        /// inside the original point into the copy.
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            // Unlike Unity, the copy keeps the original name without "(Clone)", no Awake runs on
            // its components, and every field is copied, where Unity copies only serialized data.
            GameObject copy = source.Copy(map);
            foreach (Object o in map.Values) Remap(o, map);
            copy.transform.SetParent(parent, false);
            if (worldPositionStays)
                copy.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            return (T)map[original];
        }

        private static void Remap(Object o, Dictionary<Object, Object> map)
        {
            for (Type t = o.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(o);
                    // Event fields and canvas renderers in the copy are replaced by new, empty
                    // instances, so even listeners set up in the editor are dropped, which Unity's
                    // copy keeps.
                    if (v is Object r && map.TryGetValue(r, out Object n)) f.SetValue(o, n);
                    else if (v is Events.UnityEventBase || v is CanvasRenderer) f.SetValue(o, Activator.CreateInstance(v.GetType()));
                    else if (v is Object[] array && !f.IsInitOnly)
                    {
                        var copy = (Object[])array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy[i] is Object e && map.TryGetValue(e, out Object m)) copy[i] = m;
                        f.SetValue(o, copy);
                    }
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;
        public int layer;

        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            m_components.Add(transform);
            s_live.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This only sets the flag: unlike Unity, no OnEnable or OnDisable runs and no coroutine
        /// stops.
        /// </summary>
        public void SetActive(bool value) => m_active = value;

        /// Adds the component and runs its Awake.
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_components.Add(c);
            // Awake runs at once even on an inactive object, while Unity defers it until the
            // object becomes active.
            c.Call("Awake");
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(m_components.OfType<T>());
            foreach (Transform child in transform) child.gameObject.Collect(list, includeInactive);
        }

        internal GameObject Copy(Dictionary<Object, Object> map)
        {
            var go = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.m_active = m_active;
            go.layer = layer;
            map[this] = go;
            transform.CopyTo(go.transform);
            map[transform] = go.transform;
            foreach (Component c in m_components.Where(c => c != transform))
            {
                Component cc = c.CloneTo(go);
                go.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in transform) child.gameObject.Copy(map).transform.SetParent(go.transform, false);
            return go;
        }

        internal override void OnDestroyed()
        {
            base.OnDestroyed();
            s_live.Remove(this);
            foreach (Transform child in transform) child.gameObject.OnDestroyed();
            foreach (Component c in m_components) c.m_destroyed = true;
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal Component CloneTo(GameObject go)
        {
            var c = (Component)MemberwiseClone();
            c.gameObject = go;
            return c;
        }

        internal override void OnDestroyed()
        {
            // Destroying a Transform does nothing here, while Unity refuses it with an error.
            if (this is Transform) return;
            base.OnDestroyed();
            gameObject.m_components.Remove(this);
        }

        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        /// Runs one of Unity's message methods (Awake, Update, LateUpdate) when the class has it.
        internal void Call(string method)
        {
            Type type = GetType();
            if (!s_methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[(type, method)] = m;
            }
            m?.Invoke(this, null);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// Runs the routine up to its first yield now, the rest in later frames.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            if (c.Step()) Engine.s_coroutines.Add(c);
            return c;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly MonoBehaviour m_owner;
        private readonly IEnumerator m_routine;
        private float m_resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_routine = routine; }

        /// Advances the routine when its wait is over; false once it has ended.
        internal bool Step()
        {
            // Only a destroyed owner ends the routine here; Unity also stops it when the owner's
            // game object is deactivated.
            if (!m_owner) return false;
            if (Time.time < m_resumeAt) return true;
            if (!m_routine.MoveNext()) return false;
            // Only WaitForSeconds delays the routine. Any other yielded value, a nested Coroutine
            // included, resumes it next frame, while Unity waits for a nested coroutine to finish.
            m_resumeAt = m_routine.Current is WaitForSeconds w ? Time.time + w.m_seconds : 0f;
            return true;
        }
    }

    /// The host's part: a frame runs Update, then the coroutines, then LateUpdate on every active
    /// and enabled MonoBehaviour, with Time advancing.
    public static class Engine
    {
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            // Only Awake, Update and LateUpdate are ever sent, so Start, OnEnable and OnDestroy
            // never run in this stub.
            Send("Update");
            s_coroutines.RemoveAll(c => !c.Step());
            Send("LateUpdate");
            Time.frameCount++;
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 0.0001f; t += deltaTime) Frame(deltaTime);
        }

        private static void Send(string method)
        {
            foreach (GameObject go in GameObject.s_live.ToArray())
                foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
                    if (b && b.enabled && go.activeInHierarchy) b.Call(method);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; internal set; }

        internal static void Advance(float dt)
        {
            deltaTime = unscaledDeltaTime = dt;
            time += dt;
            unscaledTime += dt;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine("[Info   : Unity Log] " + message);
        public static void LogWarning(object message) => System.Console.WriteLine("[Warning: Unity Log] " + message);
    }
}
