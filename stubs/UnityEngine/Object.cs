// Stand-in for the game engine's object model: objects, components, behaviours and their messages,
// coroutines, scenes and the frame loop that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
#pragma warning disable 660, 661
    public class Object
    {
        private static int ids;
        private readonly int id = ++ids;
        internal bool destroyed;
        public virtual string name { get; set; }

        public int GetInstanceID() { return id; }

        private static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        // A destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) { return Alive(a) ? ReferenceEquals(a, b) : !Alive(b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }

        public static void Destroy(Object o)
        {
            if (!Alive(o)) return;
            if (o is GameObject go) go.Kill();
            else if (o is Component c && !(c is Transform)) c.gameObject.Remove(c);
            else o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o is Component c ? c.gameObject : o as GameObject;
            if (go != null) go.Root.sceneHandle = SceneManager.Kept;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }
#pragma warning restore 660, 661

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle = SceneManager.GetActiveScene().handle;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public int layer;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.Objects.Add(this);
            foreach (Type type in types) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal GameObject Root => transform.parent == null ? this : transform.parent.gameObject.Root;
        public Scene scene => new Scene(Root.sceneHandle);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) Engine.Activation(this, !was);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (activeInHierarchy && c is Behaviour b) Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray(); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                foreach (Component c in t.gameObject.components) if (c is T found) return found;
            return default(T);
        }

        /// <summary>This object and its descendants, depth first; inactive branches only when asked.</summary>
        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.Tree(includeInactive)) yield return g;
        }

        internal void Remove(Component c)
        {
            components.Remove(c);
            c.Teardown(activeInHierarchy);
        }

        internal void Kill()
        {
            bool active = activeInHierarchy;
            transform.Detach();
            Teardown(active);
        }

        private void Teardown(bool active)
        {
            Engine.Objects.Remove(this);
            foreach (Component c in components.ToArray()) if (!c.destroyed) c.Teardown(active);
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Teardown(active && child.gameObject.activeSelf);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        private GameObject owner;
        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        internal virtual void Teardown(bool active) { destroyed = true; }
    }

    public class Behaviour : Component
    {
        private bool on = true;
        internal bool awoken, started;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (awoken && gameObject.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => on && awoken && !destroyed && gameObject.activeInHierarchy;

        internal override void Teardown(bool active)
        {
            if (active && on && awoken) Engine.Send(this, "OnDisable");
            if (awoken) Engine.Send(this, "OnDestroy");
            destroyed = true;
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal int frame;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs to the first yield at once; `yield return null` resumes on the next frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine { routine = routine, frame = Engine.FrameCount };
            coroutines.Add(co);
            Engine.Step(co);
            return co;
        }

        public void StopCoroutine(Coroutine co) { if (co != null) { co.done = true; coroutines.Remove(co); } }

        internal override void Teardown(bool active)
        {
            base.Teardown(active);
            foreach (Coroutine co in coroutines) co.done = true;
            coroutines.Clear();
        }
    }

    /// <summary>The engine's player loop, driven by the host one frame at a time.</summary>
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        public static int FrameCount { get; private set; }

        public static void Frame()
        {
            FrameCount++;
            Time.unscaledTime += FrameTime;
            MonoBehaviour[] live = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in live)
            {
                if (!b.isActiveAndEnabled) continue;
                if (!b.started) { b.started = true; Send(b, "Start"); }
                if (b.isActiveAndEnabled) Send(b, "Update");
            }
            foreach (MonoBehaviour b in live)
                foreach (Coroutine co in b.coroutines.ToArray())
                    if (!b.destroyed && b.gameObject.activeInHierarchy && co.frame < FrameCount) Step(co);
            foreach (Graphic g in Object.FindObjectsOfType<Graphic>()) if (g.dirty && g.isActiveAndEnabled) g.Rebuild();
        }

        /// <summary>Destroys every object, kept ones too, as a fresh start of the game.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.Where(g => g.transform.parent == null).ToArray()) Object.Destroy(go);
        }

        internal static void Step(Coroutine co)
        {
            co.frame = FrameCount;
            if (co.done) return;
            try { if (!co.routine.MoveNext()) co.done = true; }
            catch (Exception e) { co.done = true; Debug.LogError(e); }
        }

        internal static void Wake(Behaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        internal static void Activation(GameObject go, bool on)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
            {
                if (on && !go.activeInHierarchy) return;
                if (on) Wake(b);
                else if (b.awoken && b.enabled && !b.destroyed) Send(b, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activation(child.gameObject, on);
        }

        /// <summary>Calls a message method found by name on the behaviour's class or a base class, private ones too.</summary>
        internal static void Send(Behaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(Behaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try { method.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }

    public static class Time
    {
        public static float unscaledTime;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Resources
    {
        /// <summary>Inactive objects too.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Engine.Objects.SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(int handle) { this.handle = handle; }
        public int handle { get; }
        public bool IsValid() { return handle != 0; }
    }

    public static class SceneManager
    {
        internal const int Kept = -1;
        private static int active = 1;
        /// <summary>Set by the game: builds the content of a scene being loaded, by name.</summary>
        public static Action<string> Build;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene(active); }

        public static void LoadScene(string name)
        {
            foreach (GameObject go in Engine.Objects.Where(g => g.transform.parent == null && g.sceneHandle != Kept).ToArray()) Object.Destroy(go);
            active++;
            if (Build != null) Build(name);
            if (sceneLoaded != null) sceneLoaded(GetActiveScene(), LoadSceneMode.Single);
        }
    }
}
