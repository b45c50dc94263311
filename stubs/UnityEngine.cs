// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): a plain object model with a
// real hierarchy, the MonoBehaviour lifecycle called by name through reflection, a simulated clock on
// which coroutines, Invoke and tweens run, the filling of serialized fields that a scene or prefab would
// hold, scene loading through builders that the host registers, WWW and Ping behind a base-URL setting,
// and Resources read from the Resources folder shipped beside the game's code. Missing art (textures, audio
// clips, materials, fonts in serialized fields) is a blank placeholder. Nothing is rendered.
// Settings (environment variables): GAME_DATA_DIR (persistentDataPath, default ./data), GAME_API_BASE
// (base URL that replaces the scheme and host of every requested URL; unset = requests fail as offline),
// GAME_OFFLINE=1 (internetReachability says not reachable).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The engine's loop: frames of a fixed deltaTime, and the hooks a host or a test drives.</summary>
    public static class Engine
    {
        public static event Action Frame;
        public static readonly List<string> Errors = new List<string>();
        public static bool QuitRequested;
        internal static readonly List<GameObject> Roots = new List<GameObject>();
        internal static readonly List<Object> ToDestroy = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();
        internal static string SceneToLoad;

        public static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject root in Roots.ToArray())
            {
                foreach (GameObject go in root.SelfAndDescendants())
                {
                    yield return go;
                }
            }
        }

        static IEnumerable<MonoBehaviour> ActiveBehaviours()
        {
            return AllObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabled && !b.destroyed).ToList();
        }

        public static void RunFrame()
        {
            foreach (MonoBehaviour b in ActiveBehaviours())
            {
                if (!b.started && b.gameObject.activeInHierarchy && b.enabled)
                {
                    b.started = true;
                    b.CallLifecycle("Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, on the same 1/60 s step as Update.
            // Unity runs it zero or more times a frame on its own fixed timestep, 0.02 s by
            // default.
            Broadcast("FixedUpdate");
            Broadcast("Update");
            foreach (Coroutine c in Coroutines.ToArray())
            {
                c.Step();
            }
            foreach (InvokeEntry entry in Invokes.ToArray())
            {
                if (entry.due <= Time.time && Invokes.Remove(entry) && !entry.owner.destroyed)
                {
                    entry.owner.CallMethod(entry.method, null);
                }
            }
            Broadcast("LateUpdate");
            Frame?.Invoke();
            FlushDestroy();
            if (SceneToLoad != null)
            {
                string name = SceneToLoad;
                SceneToLoad = null;
                SceneManagement.SceneManager.LoadNow(name);
            }
            Time.time += Time.deltaTime;
            Time.frameCount++;
        }

        public static void RunFor(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end && !QuitRequested)
            {
                RunFrame();
            }
        }

        static void Broadcast(string method)
        {
            foreach (MonoBehaviour b in ActiveBehaviours())
            {
                if (b.started && b.gameObject.activeInHierarchy && b.enabled && !b.destroyed)
                {
                    b.CallLifecycle(method);
                }
            }
        }

        /// <summary>OnApplicationPause(paused) on every active behaviour.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in ActiveBehaviours())
            {
                b.CallMethod("OnApplicationPause", new object[] { paused });
            }
        }

        public static void Quit()
        {
            foreach (MonoBehaviour b in ActiveBehaviours())
            {
                b.CallLifecycle("OnApplicationQuit");
            }
            QuitRequested = true;
        }

        internal static void FlushDestroy()
        {
            while (ToDestroy.Count > 0)
            {
                Object o = ToDestroy[0];
                ToDestroy.RemoveAt(0);
                Object.DestroyImmediate(o);
            }
        }

        /// <summary>Destroys every object and resets the clock: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (GameObject root in Roots.ToArray())
            {
                Object.DestroyImmediate(root);
            }
            Roots.Clear();
            ToDestroy.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Errors.Clear();
            SceneToLoad = null;
            QuitRequested = false;
            Time.time = 0;
            Time.frameCount = 0;
            Input.releasedFrame = -1;
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Errors.Add(e.ToString());
            Console.Error.WriteLine("[error] " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        public static string Setting(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }

    internal class InvokeEntry
    {
        public MonoBehaviour owner;
        public string method;
        public float due;
    }

    public class Object
    {
        private string objName = "";
        internal bool destroyed;

        public virtual string name
        {
            get { return objName; }
            set { objName = value; }
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return !(o is null) && !o.destroyed;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go)
            {
                return go.Clone() as T;
            }
            if (original is Component c)
            {
                GameObject clone = c.gameObject.Clone();
                return clone.components[c.gameObject.components.IndexOf(c)] as T;
            }
            // Any other kind of Object, such as a Material or a Texture2D, comes back as the very
            // same instance here, so changes to the result also change the original. Unity's
            // Instantiate returns a new copy.
            return original;
        }

        public static void Destroy(Object obj)
        {
            if (obj && !Engine.ToDestroy.Contains(obj))
            {
                Engine.ToDestroy.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                go.DestroyNow();
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.DestroyNow();
                c.gameObject.components.Remove(c);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null)
            {
                // The mark goes on the root of the hierarchy even when target sits under a parent,
                // so the whole tree survives scene loads. Unity honours DontDestroyOnLoad only on
                // root objects and logs a warning otherwise.
                go.transform.root.gameObject.keptOnLoad = true;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keptOnLoad;
        internal bool isAsset;
        /// <summary>Made by the engine stand-in in place of a prefab or scene object: GetComponent adds what is missing.</summary>
        public bool isPlaceholder;
        /// <summary>
        /// Any string is accepted as a tag in this stub. Unity throws when a tag is set that is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            Transform t = new Transform();
            t.owner = this;
            components.Add(t);
            if (!asset)
            {
                Engine.Roots.Add(this);
            }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset || !activeSelfValue)
                {
                    return false;
                }
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value || destroyed)
            {
                return;
            }
            if (value)
            {
                activeSelfValue = true;
                if (activeInHierarchy)
                {
                    Activated();
                }
            }
            else
            {
                if (activeInHierarchy)
                {
                    Deactivating();
                }
                activeSelfValue = false;
            }
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants())
                {
                    yield return go;
                }
            }
        }

        /// <summary>This object and its children just became active in the hierarchy.</summary>
        internal void Activated()
        {
            foreach (GameObject go in SelfAndDescendants().Where(g => g.activeInHierarchy).ToList())
            {
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                {
                    b.Activated();
                }
            }
        }

        internal void Deactivating()
        {
            foreach (GameObject go in SelfAndDescendants().Where(g => g.activeInHierarchy).ToList())
            {
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                {
                    b.Deactivating();
                }
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.owner = this;
            components.Add(c);
            SceneFiller.Fill(c);
            if (c is MonoBehaviour b && activeInHierarchy)
            {
                b.Activated();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            Component found = components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
            if (found == null && isPlaceholder && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                found = AddComponent(type);
            }
            return found;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return SelfAndDescendants().Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>()).ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null);
        }

        public void SendMessage(string methodName, object value)
        {
            // A method that no behaviour has is skipped silently. Unity's SendMessage, with its
            // default RequireReceiver option, logs an error when nothing receives the message.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                b.CallMethod(methodName, value == null ? null : new[] { value });
            }
        }

        /// <summary>Active objects only, by name (or a path of names separated by '/').</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            foreach (GameObject go in Engine.AllObjects())
            {
                if (go.activeInHierarchy && go.name == path[0])
                {
                    Transform t = path.Length == 1 ? go.transform : go.transform.Find(string.Join("/", path.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined matches nothing and gives an empty array here, whereas
            // Unity throws.
            return Engine.AllObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
        }

        internal GameObject Clone()
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(this, null, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                SceneFiller.CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            clone.name = name + "(Clone)";
            if (clone.activeInHierarchy)
            {
                clone.Activated();
            }
            return clone;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.activeSelfValue = source.activeSelfValue;
            go.isPlaceholder = source.isPlaceholder;
            go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.localRotation = source.transform.localRotation;
            if (parent != null)
            {
                go.transform.parent = parent;
            }
            foreach (Component c in source.components.Skip(1))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                copy.owner = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                CloneTree(child.gameObject, go.transform, map);
            }
            return go;
        }

        internal void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                Deactivating();
            }
            foreach (GameObject go in SelfAndDescendants().Reverse().ToList())
            {
                foreach (Component c in go.components.ToList())
                {
                    c.DestroyNow();
                }
                go.destroyed = true;
            }
            if (transform.parent != null)
            {
                transform.parent.children.Remove(transform);
            }
            Engine.Roots.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return owner.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value)
        {
            owner.SendMessage(methodName, value);
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                MonoBehaviour b = this as MonoBehaviour;
                bool live = b != null && owner != null && owner.activeInHierarchy;
                if (!value && live)
                {
                    b.CallLifecycle("OnDisable");
                }
                enabledValue = value;
                if (value && live)
                {
                    b.Activated();
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.FullName + "." + name + "/" + argCount;
            if (methodCache.TryGetValue(key, out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (m.GetParameters().Length == argCount || argCount < 0));
            }
            methodCache[key] = found;
            return found;
        }

        internal void Activated()
        {
            if (!awoken)
            {
                awoken = true;
                CallLifecycle("Awake");
            }
            if (enabled && !destroyed && owner.activeInHierarchy)
            {
                CallLifecycle("OnEnable");
            }
        }

        internal void Deactivating()
        {
            if (enabled)
            {
                CallLifecycle("OnDisable");
            }
            Engine.Coroutines.RemoveAll(c => c.owner == this);
        }

        internal override void DestroyNow()
        {
            if (awoken)
            {
                CallLifecycle("OnDestroy");
            }
            Engine.Coroutines.RemoveAll(c => c.owner == this);
            Engine.Invokes.RemoveAll(i => i.owner == this);
            base.DestroyNow();
        }

        internal void CallLifecycle(string method)
        {
            object result = CallMethod(method, null);
            if (result is IEnumerator routine)
            {
                StartCoroutine(routine);
            }
        }

        /// <summary>Calls the named method (any visibility) if the type has one; exceptions are reported, not thrown.</summary>
        internal object CallMethod(string method, object[] args)
        {
            MethodInfo m = FindMethod(GetType(), method, args == null ? 0 : args.Length);
            if (m == null && args != null)
            {
                m = FindMethod(GetType(), method, 0);
                args = null;
            }
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(this, args);
            }
            catch (Exception e)
            {
                Engine.Report(e);
                return null;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = FindMethod(GetType(), methodName, 0);
            return StartCoroutine((IEnumerator)m.Invoke(this, null), methodName);
        }

        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            // Here the coroutine starts and takes its first step even when the object is inactive.
            // Unity refuses to start a coroutine on an inactive GameObject and logs an error.
            Coroutine c = new Coroutine(this, routine, methodName);
            Engine.Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            Engine.Coroutines.RemoveAll(c => c.owner == this && c.methodName == methodName);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.Coroutines.RemoveAll(c => c.owner == this && c.Runs(routine));
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.Coroutines.Remove(routine);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Invokes.Add(new InvokeEntry { owner = this, method = methodName, due = Time.time + time });
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.Invokes.Any(i => i.owner == this && i.method == methodName);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.Invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        }
    }

    public class YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>A running coroutine: a stack of enumerators stepped once a frame on the engine clock.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private float waitUntil = -1;
        private Coroutine waitFor;
        private CustomYieldInstruction waitCustom;
        private int waitFrame;
        internal bool finished;
        private bool stepping;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            stack.Push(routine);
        }

        internal bool Runs(IEnumerator routine)
        {
            return stack.Contains(routine);
        }

        internal void Step()
        {
            if (stepping || finished)
            {
                return;
            }
            if (waitUntil >= 0 && Time.time < waitUntil - 0.0001f)
            {
                return;
            }
            if (waitFor != null && !waitFor.finished)
            {
                return;
            }
            if (waitCustom != null && (waitCustom.keepWaiting || Time.frameCount < waitFrame))
            {
                return;
            }
            waitUntil = -1;
            waitFor = null;
            waitCustom = null;
            stepping = true;
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    bool more;
                    try
                    {
                        more = top.MoveNext();
                    }
                    catch (Exception e)
                    {
                        Engine.Report(e);
                        stack.Clear();
                        break;
                    }
                    if (!more)
                    {
                        stack.Pop();
                        continue;
                    }
                    object y = top.Current;
                    if (y is WaitForSeconds w)
                    {
                        waitUntil = Time.time + w.seconds;
                        return;
                    }
                    if (y is Coroutine c)
                    {
                        if (!c.finished)
                        {
                            waitFor = c;
                            return;
                        }
                        continue;
                    }
                    if (y is CustomYieldInstruction custom)
                    {
                        // A WWW, as in Unity, resumes no earlier than the next frame.
                        if (custom.keepWaiting || custom is WWW)
                        {
                            waitCustom = custom;
                            waitFrame = Time.frameCount + 1;
                            return;
                        }
                        continue;
                    }
                    if (y is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    return;
                }
                finished = true;
                Engine.Coroutines.Remove(this);
            }
            finally
            {
                stepping = false;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentValue;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value); }
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        /// <summary>
        /// worldPositionStays is ignored and localPosition is kept as it was, so the world position
        /// moves with the new parent. With true, Unity adjusts the local values so that the world
        /// position stays put.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool wasActive = owner.activeInHierarchy;
            if (parentValue != null)
            {
                parentValue.children.Remove(this);
            }
            else
            {
                Engine.Roots.Remove(owner);
            }
            parentValue = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else if (!owner.isAsset)
            {
                Engine.Roots.Add(owner);
            }
            bool nowActive = owner.activeInHierarchy;
            if (nowActive && !wasActive)
            {
                owner.Activated();
            }
            else if (wasActive && !nowActive)
            {
                // Unity would call OnDisable here; the stand-in simply lets the object go quiet.
            }
        }

        public Transform root
        {
            get { return parentValue == null ? this : parentValue.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        public Vector3 position
        {
            // World position is only the sum of local positions up the chain, and parent rotation
            // and scale are not applied as they are in Unity. For example, a parent at (10, 0, 0)
            // with localScale 2 and a child with localPosition (1, 0, 0) gives (11, 0, 0) here and
            // (12, 0, 0) in Unity.
            get { return parentValue == null ? localPosition : parentValue.position + localPosition; }
            set { localPosition = parentValue == null ? value : value - parentValue.position; }
        }

        public Vector3 eulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            // Only this transform's world offset is subtracted. Unity also undoes the rotation and
            // scale of this transform and its parents.
            return point - position;
        }
    }

    /// <summary>Fills what a scene or prefab would hold: the serialized fields a component's code leaves null.</summary>
    internal static class SceneFiller
    {
        static readonly Assembly EngineAssembly = typeof(SceneFiller).Assembly;

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly)
                    {
                        yield return f;
                    }
                }
            }
        }

        internal static void Fill(Component c)
        {
            if (c.GetType().Assembly == EngineAssembly)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null)
                {
                    continue;
                }
                Type ft = f.FieldType;
                if (ft == typeof(string))
                {
                    f.SetValue(c, "");
                }
                else if (ft == typeof(GameObject))
                {
                    f.SetValue(c, Child(c, f.Name).gameObject);
                }
                else if (ft == typeof(Texture) || ft == typeof(Texture2D))
                {
                    f.SetValue(c, new Texture2D(2, 2) { name = f.Name });
                }
                else if (ft == typeof(AudioClip) || ft == typeof(Material) || ft == typeof(Font))
                {
                    Object asset = (Object)Activator.CreateInstance(ft);
                    asset.name = f.Name;
                    f.SetValue(c, asset);
                }
                else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract)
                {
                    if (ft.Assembly == EngineAssembly)
                    {
                        GameObject child = Child(c, f.Name).gameObject;
                        f.SetValue(c, ft == typeof(Transform) ? child.transform : child.GetComponent(ft) ?? child.AddComponent(ft));
                    }
                    else
                    {
                        f.SetValue(c, SceneObject(ft));
                    }
                }
            }
        }

        static Transform Child(Component c, string name)
        {
            GameObject child = new GameObject(name);
            child.isPlaceholder = true;
            child.transform.parent = c.transform;
            return child.transform;
        }

        /// <summary>The scene's object of a game type, made inactive and named after the type when there is none.</summary>
        internal static Component SceneObject(Type type)
        {
            Component found = Engine.AllObjects().SelectMany(go => go.components).FirstOrDefault(x => type.IsInstanceOfType(x) && !x.destroyed);
            if (found != null)
            {
                return found;
            }
            GameObject go = new GameObject(type.Name);
            go.activeSelfValue = false;
            go.isPlaceholder = true;
            return go.AddComponent(type);
        }

        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == EngineAssembly;
            for (Type t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized;
                    bool plainState = engineType && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && !(typeof(IEnumerable).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(string));
                    if (f.IsInitOnly || !(serialized || plainState) || t == typeof(MonoBehaviour) || t == typeof(Behaviour))
                    {
                        continue;
                    }
                    f.SetValue(to, Copy(f.GetValue(from), map));
                }
            }
        }

        /// <summary>A serialized value as a clone gets it: references inside the cloned tree point at the
        /// clone's objects, and arrays and lists are copies of their own.</summary>
        static object Copy(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object mapped))
            {
                return mapped;
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Copy(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                {
                    copy.Add(Copy(item, map));
                }
                return copy;
            }
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x - b.x, a.y - b.y);
        }

        public static Vector2 operator /(Vector2 a, float d)
        {
            return new Vector2(a.x / d, a.y / d);
        }

        public static Vector2 operator *(Vector2 a, float d)
        {
            return new Vector2(a.x * d, a.y * d);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3(float x, float y) : this(x, y, 0)
        {
        }

        public static Vector3 zero
        {
            get { return new Vector3(0, 0, 0); }
        }

        public static Vector3 one
        {
            get { return new Vector3(1, 1, 1); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.x, -a.y, -a.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator *(float d, Vector3 a)
        {
            return a * d;
        }

        public static Vector3 operator /(Vector3 a, float d)
        {
            return new Vector3(a.x / d, a.y / d, a.z / d);
        }

        public static bool operator ==(Vector3 a, Vector3 b)
        {
            return Math.Abs(a.x - b.x) < 1e-5f && Math.Abs(a.y - b.y) < 1e-5f && Math.Abs(a.z - b.z) < 1e-5f;
        }

        public static bool operator !=(Vector3 a, Vector3 b)
        {
            return !(a == b);
        }

        public static implicit operator Vector3(Vector2 v)
        {
            return new Vector3(v.x, v.y, 0);
        }

        public static implicit operator Vector2(Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3 v && this == v;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }

    public struct Quaternion
    {
        /// <summary>
        /// Only the angles handed to Euler are kept, and no rotation math is done, so eulerAngles
        /// gives back exactly those values: (0, 0, -90) stays -90. Unity stores four components and
        /// reports angles wrapped into 0 to 360, so -90 reads back as 270.
        /// </summary>
        private Vector3 euler;

        public static Quaternion identity
        {
            get { return new Quaternion(); }
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion { euler = new Vector3(x, y, z) };
        }

        public static Quaternion Euler(Vector3 v)
        {
            return Euler(v.x, v.y, v.z);
        }

        public Vector3 eulerAngles
        {
            get { return euler; }
            set { euler = value; }
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color black { get { return new Color(0, 0, 0); } }
        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
        public static Color grey { get { return gray; } }
        public static bool operator ==(Color x, Color y)
        {
            return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        }

        public static bool operator !=(Color x, Color y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            return obj is Color c && this == c;
        }

        public override int GetHashCode()
        {
            return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode();
        }

        public override string ToString()
        {
            return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")";
        }
    }

    public static class Time
    {
        public static float deltaTime
        {
            // This is a fixed 1/60 s in this stub, and the clock moves only through
            // Engine.RunFrame. Unity measures the real time since the last frame.
            get { return 1f / 60f; }
        }

        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        /// <summary>
        /// Log, LogWarning and LogError print only when GAME_DEBUG_LOG is 1. All three print to
        /// standard output with the same [log] prefix, whereas Unity logs them by default, each at
        /// its own level.
        /// </summary>
        public static bool enabled = Environment.GetEnvironmentVariable("GAME_DEBUG_LOG") == "1";

        public static void Log(object message)
        {
            if (enabled)
            {
                Console.WriteLine("[log] " + message);
            }
        }

        public static void LogWarning(object message)
        {
            Log(message);
        }

        public static void LogError(object message)
        {
            Log(message);
        }
    }

    public static class Mathf
    {
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
        public static float Round(float f) { return (float)Math.Round(f, MidpointRounding.ToEven); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static int Abs(int v) { return Math.Abs(v); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }
    }

    public static class Random
    {
        private static readonly System.Random rng = new System.Random();

        public static float Range(float min, float max)
        {
            return min + (float)rng.NextDouble() * (max - min);
        }

        public static int Range(int min, int max)
        {
            return max <= min ? min : rng.Next(min, max);
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        /// <summary>
        /// The value is stored only, and frames keep the fixed step of Time.deltaTime. Unity paces
        /// its frames to this value.
        /// </summary>
        public static int targetFrameRate { get; set; }

        public static RuntimePlatform platform
        {
            // This is always LinuxPlayer in this stub, so checks for Android are false. Unity
            // reports the platform that is actually running.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Engine.Setting("GAME_DATA_DIR") ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return Engine.Setting("GAME_OFFLINE") == "1" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        public static readonly List<string> OpenedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            // The URL is only recorded in OpenedUrls and printed. No browser or handler is opened,
            // as Unity would do.
            OpenedUrls.Add(url);
            Console.WriteLine("[open url] " + url);
        }

        public static void Quit()
        {
            Console.WriteLine("[quit]");
            Engine.Quit();
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is a fixed 1280 by 720 at 160 dpi. Unity reports the real display or window.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static float dpi { get { return 160; } }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Desktop"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        /// <summary>
        /// This is the machine's name, so every program on that host sees the same value. Unity
        /// gives an identifier of its own for the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
    }

    public enum KeyCode
    {
        None,
        Backspace,
        Escape
    }

    public static class Input
    {
        static KeyCode releasedKey;
        internal static int releasedFrame = -1;

        /// <summary>The host's key release: GetKeyUp(key) is true during the next frame only.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            releasedKey = key;
            releasedFrame = Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return releasedFrame == Time.frameCount && releasedKey == key;
        }

        public static bool GetMouseButtonDown(int button)
        {
            // This is always false, because no mouse or touch input reaches this stub; the only
            // input seen is keys released through ReleaseKey.
            return false;
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;
        internal byte[] encoded;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
            encoded = null;
        }

        public bool Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            encoded = null;
            return true;
        }

        public void Apply()
        {
        }

        /// <summary>A PNG is decoded to its size and pixels (bottom row first, as in Unity); other bytes are only kept.</summary>
        public bool LoadImage(byte[] data)
        {
            encoded = data;
            // Any data that is not a PNG, JPEG included, leaves the size and pixels as they were
            // and still returns true. Unity decodes JPEG too and returns false for data it cannot
            // read. Either way, the bytes are kept for EncodeToPNG.
            if (data.Length < 8 || data[0] != 0x89 || data[1] != (byte)'P')
            {
                return true;
            }
            BigGustave.Png png = BigGustave.Png.Open(data);
            width = png.Width;
            height = png.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    BigGustave.Pixel p = png.GetPixel(x, y);
                    pixels[(height - 1 - y) * width + x] = new Color(p.R / 255f, p.G / 255f, p.B / 255f, p.A / 255f);
                }
            }
            return true;
        }

        /// <summary>The bytes the texture was loaded from, until its pixels are changed; then its pixels as a PNG.</summary>
        public byte[] EncodeToPNG()
        {
            if (encoded == null)
            {
                BigGustave.PngBuilder builder = BigGustave.PngBuilder.Create(width, height, true);
                for (int i = 0; i < pixels.Length; i++)
                {
                    Color c = pixels[i];
                    builder.SetPixel(new BigGustave.Pixel((byte)(c.r * 255f + 0.5f), (byte)(c.g * 255f + 0.5f), (byte)(c.b * 255f + 0.5f), (byte)(c.a * 255f + 0.5f), false), i % width, height - 1 - i / width);
                }
                encoded = builder.Save();
            }
            return encoded;
        }
    }

    public class AudioClip : Object
    {
    }

    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset(string text)
        {
            content = text;
        }

        public string text
        {
            get { return content; }
        }

        public override string ToString()
        {
            return content;
        }
    }

    public class Font : Object
    {
        public void RequestCharactersInTexture(string characters)
        {
        }
    }

    public class Material : Object
    {
        public int renderQueue { get; set; }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; } = new Material();
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }

    public sealed class AudioSource : Behaviour
    {
        // As placed in a scene, the source holds a clip: a blank placeholder until the game sets one.
        public AudioClip clip { get; set; } = new AudioClip();
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Only the flag is set, and it stays true until Pause or Stop. No sound plays, and
            // isPlaying does not turn false when the clip would have ended, as it does in Unity.
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
    }

    public class CircleCollider2D : Collider2D
    {
    }

    public class Collision2D
    {
        public GameObject gameObject { get; set; }
    }

    public class Camera : Behaviour
    {
    }

    /// <summary>Files under the Resources folder shipped with the game: text as TextAsset, audio as a blank
    /// AudioClip, a prefab file (lines "tag=..." and "component=TypeName") as a placeholder GameObject.</summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = Directory.Exists(Path.GetDirectoryName(Path.Combine(dir, path)))
                ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(dir, path)), Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            if (file == null)
            {
                return null;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".wav" || ext == ".mp3" || ext == ".ogg")
            {
                return new AudioClip { name = Path.GetFileName(path) };
            }
            if (ext == ".prefab")
            {
                GameObject prefab = new GameObject(Path.GetFileName(path), true);
                prefab.isPlaceholder = true;
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] kv = line.Split('=', 2);
                    if (kv[0] == "tag")
                    {
                        prefab.tag = kv[1].Trim();
                    }
                    else if (kv[0] == "component")
                    {
                        Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(kv[1].Trim())).FirstOrDefault(t => t != null);
                        prefab.AddComponent(type);
                    }
                }
                return prefab;
            }
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }
    }

    /// <summary>Real HTTP, but the scheme and host of the URL are replaced by GAME_API_BASE; with no setting
    /// the request ends in an error as when offline. A file:// URL reads that file. The engine waits for the
    /// answer before it resumes a coroutine that yields on it, so a run is the same whatever the network's speed.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        public static event Action<string> Requested;
        private readonly System.Threading.Tasks.Task<byte[]> task;
        private string errorText;
        public readonly string url;

        public WWW(string url) : this(url, null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            string target = Redirect(url);
            bool isFile = url.StartsWith("file://");
            Console.WriteLine("[www] " + (form == null ? "GET " : "POST ") + url + (target == null && !isFile ? " (no GAME_API_BASE: offline)" : ""));
            Requested?.Invoke(url);
            if (isFile)
            {
                task = System.Threading.Tasks.Task.Run(() => File.ReadAllBytes(url.Substring("file://".Length)));
                return;
            }
            if (target == null)
            {
                errorText = "Cannot resolve destination host";
                return;
            }
            HttpRequestMessage message = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, target);
            if (form != null)
            {
                message.Content = form.Build();
                foreach (var h in form.headers)
                {
                    message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            task = System.Threading.Tasks.Task.Run(async () =>
            {
                HttpResponseMessage response = await client.SendAsync(message);
                byte[] body = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode)
                {
                    errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                return body;
            });
        }

        internal static string Redirect(string url)
        {
            string baseUrl = Engine.Setting("GAME_API_BASE");
            if (baseUrl == null || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || !uri.Scheme.StartsWith("http"))
            {
                return null;
            }
            return baseUrl.TrimEnd('/') + uri.PathAndQuery;
        }

        public bool isDone
        {
            get
            {
                // The caller is blocked until the request ends, so isDone is never seen false. In
                // Unity, isDone reads false while the download runs.
                Wait();
                return true;
            }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        void Wait()
        {
            if (task == null || errorText != null && task.IsCompleted)
            {
                return;
            }
            try
            {
                task.Wait();
            }
            catch (Exception e)
            {
                errorText = errorText ?? (e.InnerException ?? e).Message;
            }
        }

        public string error
        {
            get
            {
                Wait();
                return errorText;
            }
        }

        public byte[] bytes
        {
            get
            {
                Wait();
                return errorText == null && task != null ? task.Result : new byte[0];
            }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(bytes); }
        }

        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s ?? "");
        }

        public void Dispose()
        {
        }
    }

    public sealed class WWWForm
    {
        private readonly MultipartFormDataContent multipart = new MultipartFormDataContent();
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        private bool hasBinary;

        public Dictionary<string, string> headers { get; } = new Dictionary<string, string>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            hasBinary = true;
            // mimeType is ignored, so the part is sent without that content type. Unity sends it
            // as the part's Content-Type.
            multipart.Add(new ByteArrayContent(contents), fieldName, fileName);
        }

        internal HttpContent Build()
        {
            if (!hasBinary)
            {
                return new FormUrlEncodedContent(fields);
            }
            foreach (var f in fields)
            {
                multipart.Add(new StringContent(f.Value), f.Key);
            }
            return multipart;
        }
    }

    /// <summary>Never contacts the address the code names: it pings the host of GAME_API_BASE instead.</summary>
    public sealed class Ping
    {
        private readonly System.Threading.Tasks.Task<long> task;

        public Ping(string address)
        {
            string baseUrl = Engine.Setting("GAME_API_BASE");
            if (baseUrl == null || !Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri uri))
            {
                return;
            }
            task = System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var reply = new System.Net.NetworkInformation.Ping().Send(uri.Host, 1000);
                    return reply.Status == System.Net.NetworkInformation.IPStatus.Success ? reply.RoundtripTime : -1L;
                }
                catch (Exception)
                {
                    return -1L;
                }
            });
        }

        public bool isDone
        {
            get
            {
                // The caller is blocked until the ping ends, which takes at most about the
                // one-second timeout, so isDone is never seen false, unlike Unity, where it stays
                // false until the reply arrives. With no usable GAME_API_BASE there is no task,
                // and isDone is true at once.
                task?.Wait();
                return true;
            }
        }

        public int time
        {
            get { return task == null ? -1 : (int)task.Result; }
        }
    }

    /// <summary>The device's Java classes: plain; the game reaches them only on Android.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return default(ReturnType);
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return default(FieldType);
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        public static event Action<string> SceneLoaded;
        public static string ActiveScene { get; private set; }

        /// <summary>The host registers what a scene holds: a builder that makes its root objects.</summary>
        public static void Register(string sceneName, Action builder)
        {
            builders[sceneName] = builder;
        }

        /// <summary>As in Unity, the load happens at the end of the current frame.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.SceneToLoad = sceneName;
        }

        internal static void LoadNow(string sceneName)
        {
            foreach (GameObject root in Engine.Roots.ToArray())
            {
                if (!root.keptOnLoad)
                {
                    Object.DestroyImmediate(root);
                }
            }
            ActiveScene = sceneName;
            Console.WriteLine("[scene] " + sceneName);
            builders[sceneName]();
            SceneLoaded?.Invoke(sceneName);
        }
    }
}

namespace UnityEngine.UI
{
    internal class Placeholder
    {
    }
}

namespace UnityEngine.Events
{
    internal class Placeholder
    {
    }
}

namespace UnityEngine.EventSystems
{
    internal class Placeholder
    {
    }
}
