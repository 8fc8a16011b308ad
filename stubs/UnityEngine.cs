// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, the frame loop,
// coroutines, a small sphere/capsule physics step, input that the host sets and scene loading.
// It runs the game's scripts without a screen; the host (example or tests) drives it with Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool Destroyed;
        string ObjectName = "";
        public virtual string name { get => ObjectName; set => ObjectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.Destroyed, bn = b is null || b.Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.Destroyed;
        // Collections compare by reference, so a destroyed object is never taken for another.
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object => Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Cloner.Clone(original, null, false, (position, rotation));
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object
            => Cloner.Clone(original, parent, worldPositionStays, null);

        public static void Destroy(Object obj, float t = 0)
        {
            if (obj is null) return;
            if (t > 0) Engine.Schedule(t, () => Destroy(obj));
            else Engine.DestroyQueue.Add(obj);
        }
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.KeepOnLoad = true;
        }
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
            => Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.Components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal bool IsPrefab, KeepOnLoad;
        bool ActiveSelf = true;
        /// <summary>
        /// Any string is accepted as a tag; Unity throws for a tag not defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject(string name = "GameObject") : this(name, false) { }
        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            IsPrefab = prefab;
            transform = new Transform { Owner = this };
            Components.Add(transform);
            Engine.All.Add(this);
        }
        // Host side: a prefab root stays out of the scene until it is instantiated.
        public static GameObject CreatePrefab(string name) => new GameObject(name, true);

        internal bool InScene => !Destroyed && !transform.root.gameObject.IsPrefab;
        public bool activeSelf => ActiveSelf;
        public bool activeInHierarchy => ActiveSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            // In Unity, deactivating an object stops its coroutines at once; here they end only
            // when the next frame's Resume finds the object inactive.
            ActiveSelf = value;
            if (value) Engine.Wake(this);
        }
        internal void SetActiveSilently(bool value) => ActiveSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Owner = this;
            Components.Add(c);
            if (c is MonoBehaviour b) Engine.Behaviours.Add(b);
            Engine.Wake(this);
            return c;
        }
        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.TryGetComponent(out T c)) return c;
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.Components.OfType<T>());
            foreach (Transform child in go.transform.Children) Collect(child.gameObject, includeInactive, list);
        }
        public void SendMessage(string methodName)
        {
            // With no receiver the call is silently skipped, whereas Unity's default
            // RequireReceiver option logs an error.
            foreach (var b in Components.OfType<MonoBehaviour>().ToList()) Engine.Send(b, methodName);
        }

        public static GameObject Find(string name)
            => Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        public static GameObject[] FindGameObjectsWithTag(string tag)
            => Engine.SceneObjects().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject Owner;
        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;
        public string tag => Owner.tag;
        public override string name { get => Owner.name; set => Owner.name = value; }
        public T GetComponent<T>() => Owner.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => Owner.TryGetComponent(out component);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);
        public bool CompareTag(string t) => Owner.tag == t;
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        Transform Parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => Parent;
        public Transform root => Parent is null ? this : Parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if ((t = t.Children.FirstOrDefault(c => c.name == part)) is null) return null;
            return t;
        }

        public Vector3 position
        {
            // Scale is ignored: a child at local (1,0,0) under a parent scaled by 2 is 1 unit away
            // here but 2 in Unity.
            get => Parent is null ? localPosition : Parent.position + Parent.rotation * localPosition;
            set => localPosition = Parent is null ? value : Quaternion.Inverse(Parent.rotation) * (value - Parent.position);
        }
        public Quaternion rotation
        {
            get => Parent is null ? localRotation : Parent.rotation * localRotation;
            set => localRotation = Parent is null ? value : Quaternion.Inverse(Parent.rotation) * value;
        }
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        internal void SetParentSilently(Transform newParent) => Parent = newParent;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            bool wasInScene = gameObject.InScene;
            Parent?.Children.Remove(this);
            Parent = newParent;
            newParent?.Children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
            if (!wasInScene) Engine.Wake(gameObject);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: toggling it sends no OnEnable or OnDisable, and Start, FixedUpdate and
        /// Update simply skip the behaviour while it is false.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started;

        /// <summary>
        /// The routine starts even on an inactive object, where Unity refuses with an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName)
        {
            var routine = (IEnumerator)Engine.FindMethod(GetType(), methodName, 0).Invoke(this, null);
            return Engine.StartRoutine(this, routine, methodName);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in Engine.Routines.Where(c => c.Owner == (object)this && c.Name == methodName)) c.Done = true;
        }
        public static void print(object message) => Debug.Log(message);
    }

    public class WaitForSeconds
    {
        public readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }
    public class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal string Name;
        internal double WakeTime;
        internal bool Done;
    }

    public static class Time
    {
        /// <summary>
        /// deltaTime is always the fixed step of 0.02 s, so every frame lasts exactly one physics
        /// step, unlike Unity's variable frame time.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
        public static float time => (float)(Engine.FrameCount * 0.02);
        /// <summary>
        /// Follows simulated time, not the wall clock.
        /// </summary>
        public static float realtimeSinceStartup => time;
    }

    /// <summary>
    /// The host's frame loop. Each Frame advances simulated time by 0.02 s: Start for new behaviours,
    /// FixedUpdate, the physics step with trigger messages, Update, coroutines and clip events, then
    /// the end-of-frame destroys. Time never follows the wall clock.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly List<(double At, Action Call)> Scheduled = new List<(double, Action)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> Methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static int FrameCount;

        internal static IEnumerable<GameObject> SceneObjects() => All.Where(g => g.InScene).ToList();

        public static void Frame()
        {
            FrameCount++;
            foreach (var b in Live()) if (!b.Started) { b.Started = true; Send(b, "Start"); }
            foreach (var b in Live()) Send(b, "FixedUpdate");
            Physics.Step();
            foreach (var b in Live()) Send(b, "Update");
            foreach (var c in Routines.ToList()) Resume(c);
            Routines.RemoveAll(c => c.Done);
            foreach (var s in Scheduled.Where(s => s.At <= Time.time + 1e-4).ToList()) { Scheduled.Remove(s); s.Call(); }
            EndOfFrame();
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); i > 0; i--) Frame();
        }

        public static void Reset()
        {
            foreach (var g in All) g.Destroyed = true;
            foreach (var b in Behaviours) b.Destroyed = true;
            All.Clear(); Behaviours.Clear(); Routines.Clear(); DestroyQueue.Clear(); Scheduled.Clear();
            FrameCount = 0;
            Input.Clear();
            Physics.Touching.Clear();
            Debug.Lines.Clear();
            SceneManager.Builders.Clear();
            Unity.Services.Core.StandInState.Reset();
        }

        static List<MonoBehaviour> Live() => Behaviours.Where(b => !b.Destroyed && b.Awoken && b.enabled && b.gameObject.activeInHierarchy && b.gameObject.InScene).ToList();

        internal static void Schedule(float delay, Action call) => Scheduled.Add((Time.time + delay, call));

        // Awake runs once a component is in the scene on an active object.
        internal static void Wake(GameObject go)
        {
            // Awake is sent but never OnEnable, which Unity calls right after Awake for an enabled
            // behaviour on an active object.
            if (!go.InScene || !go.activeInHierarchy) return;
            foreach (var b in go.Components.OfType<MonoBehaviour>().ToList())
                if (!b.Awoken) { b.Awoken = true; Send(b, "Awake"); }
            foreach (Transform child in go.transform.Children.ToList()) Wake(child.gameObject);
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (Methods.TryGetValue((type, name, args), out var m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return Methods[(type, name, args)] = m;
        }

        // Calls a message on a behaviour; like the engine, an exception is logged and play goes on.
        internal static void Send(MonoBehaviour b, string name, params object[] args)
        {
            if (b.Destroyed) return;
            var m = FindMethod(b.GetType(), name, args.Length);
            if (m == null) return;
            try { m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { Owner = owner, Routine = routine, Name = name };
            Routines.Add(c);
            Step(c);
            return c;
        }

        static void Resume(Coroutine c)
        {
            if (c.Done) return;
            if (c.Owner.Destroyed || !c.Owner.gameObject.activeInHierarchy) { c.Done = true; return; }
            if (c.WakeTime <= Time.time + 1e-4) Step(c);
        }

        static void Step(Coroutine c)
        {
            try
            {
                if (!c.Routine.MoveNext()) { c.Done = true; return; }
            }
            catch (Exception e) { c.Done = true; Debug.LogException(e); return; }
            // Only WaitForSeconds delays; any other yielded value, including a nested IEnumerator
            // or Coroutine, resumes on the next frame, whereas Unity waits for a nested routine to
            // finish.
            c.WakeTime = c.Routine.Current is WaitForSeconds w ? Time.time + w.Seconds : 0;
        }

        static void EndOfFrame()
        {
            var queue = DestroyQueue.ToList();
            DestroyQueue.Clear();
            foreach (var o in queue) DestroyNow(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.Destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.Children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.Components.ToList()) DestroyNow(c);
                go.transform.parent?.Children.Remove(go.transform);
                go.Destroyed = true;
                All.Remove(go);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b && b.Awoken) Send(b, "OnDestroy");
                c.Destroyed = true;
                c.gameObject.Components.Remove(c);
                if (c is MonoBehaviour mb) Behaviours.Remove(mb);
            }
            else if (o is Transform t) t.Destroyed = true;
        }
    }

    /// <summary>Copies a hierarchy the way Instantiate does.</summary>
    static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? pose) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyObjects(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
            if (pose is (Vector3 p, Quaternion r)) { copy.transform.position = p; copy.transform.rotation = r; }
            Engine.Wake(copy);
            return (T)map[original];
        }

        static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.Components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Owner = copy;
                copy.Components.Add(cc);
                if (cc is MonoBehaviour b) Engine.Behaviours.Add(b);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.Children)
            {
                var childCopy = CopyObjects(child.gameObject, map);
                childCopy.transform.parent?.Children.Remove(childCopy.transform);
                copy.transform.Children.Add(childCopy.transform);
                childCopy.transform.SetParentSilently(copy.transform);
            }
            return copy;
        }

        // Public and [SerializeField] fields are copied, as the engine serialises them.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) copy.Add(Remap(item, map));
                return copy;
            }
            // Other reference values, such as instances of serialisable plain classes, are shared
            // between original and clone, whereas Unity's serialiser gives the clone its own copy.
            return value;
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string, not linked to the system clipboard.
        /// </summary>
        public static string systemCopyBuffer = "";
    }

    public static class Debug
    {
        public static readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Log and LogWarning only record into Lines and print nothing, unlike Unity's console;
        /// LogError also writes to standard error.
        /// </summary>
        public static void Log(object message) => Lines.Add(message?.ToString());
        public static void LogWarning(object message) => Log(message);
        public static void LogError(object message) { Lines.Add(message?.ToString()); Console.Error.WriteLine(message); }
        public static void LogException(Exception e) => LogError(e);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }
    public struct Scene { public string name; }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        static string Active = "";

        // Host side: scenes are built in code by a builder registered under the scene's name.
        public static void RegisterScene(string name, Action builder) => Builders[name] = builder;
        public static Scene GetActiveScene() => new Scene { name = Active };

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Loading is immediate and synchronous, where Unity's LoadScene finishes on the next
            // frame; an unregistered scene name throws KeyNotFoundException instead of Unity's
            // logged error.
            foreach (var go in Engine.All.Where(g => g.transform.parent is null && !g.KeepOnLoad).ToList())
                Engine.DestroyNow(go);
            Active = sceneName;
            Builders[sceneName]();
        }
    }
}
