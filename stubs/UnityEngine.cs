// Stand-in for the Unity engine's object model: objects, components, life cycle messages,
// coroutines, scenes and events, with a host side (Engine, Inspector) that loads scenes and runs
// the frames as the engine does. Only the members the scripts call.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            return Alive(a) ? (object)a == b : !Alive(b);
        }
        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }
        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !Alive(this);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        private static bool Alive(Object o)
        {
            return (object)o != null && !o.m_destroyed;
        }
        public static void Destroy(Object obj)
        {
            // Destruction is immediate here, while Unity finishes it after the current frame's
            // update. A destroyed component is only flagged here: it stays in its object's list,
            // gets no OnDisable or OnDestroy, and keeps its coroutines, whereas Unity sends both
            // messages and stops them.
            if (obj is GameObject go)
                Engine.Kill(go);
            else if ((object)obj != null)
                obj.m_destroyed = true;
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in Engine.s_objects)
                if (go.activeInHierarchy)
                    foreach (Component component in go.m_components)
                        if (component is T found)
                            return found;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private bool m_active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.s_objects.Add(this);
        }
        public Transform transform { get; }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy
        {
            get { return m_active && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            m_components.Add(component);
            // While a scene is built, Awake waits until all of its objects exist.
            if (component is MonoBehaviour behaviour && activeInHierarchy && !Engine.s_building)
                behaviour.Wake();
            return component;
        }
        public T GetComponent<T>()
        {
            return m_components.OfType<T>().FirstOrDefault();
        }
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }
        public void SetActive(bool value)
        {
            if (m_active == value)
                return;
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            m_active = value;
            if (parentActive && !Engine.s_building)
                Engine.Activate(this, value);
        }
        /// <summary>
        /// Calls the named method, private ones included, on every script of this object, with
        /// the value when the method takes one.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in m_components.OfType<MonoBehaviour>().ToArray())
                received |= Engine.Send(behaviour, methodName, value);
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }
        public void SetParent(Transform newParent)
        {
            // Reparenting sends no OnEnable or OnDisable here, unlike Unity, which sends them when
            // the move changes whether the object is active in the hierarchy.
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        private bool m_enabled = true;
        internal bool m_awake, m_live, m_started;

        public bool enabled { get { return m_enabled; } set { m_enabled = value; Refresh(); } }

        internal void Wake()
        {
            if (!m_awake)
            {
                m_awake = true;
                Engine.Send(this, "Awake");
            }
            Refresh();
        }
        /// <summary>
        /// Sends OnEnable or OnDisable when the script starts or stops being enabled on an active
        /// object.
        /// </summary>
        internal void Refresh(bool alive = true)
        {
            bool live = alive && m_awake && m_enabled && !m_destroyed && gameObject.activeInHierarchy;
            if (live == m_live)
                return;
            m_live = live;
            Engine.Send(this, live ? "OnEnable" : "OnDisable");
        }
        public void StartCoroutine(IEnumerator routine)
        {
            // Returns nothing here, where Unity returns a Coroutine handle.
            Engine.StartRoutine(this, routine);
        }
        public void StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Engine.StartRoutine(this, (IEnumerator)method.Invoke(this, null));
        }
        public void StopAllCoroutines()
        {
            Engine.s_routines.RemoveAll(r => r.Owner == this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            return new T { name = typeof(T).Name };
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    internal sealed class Routine
    {
        public MonoBehaviour Owner;
        public IEnumerator Body;
        public double ResumeAt;
        public WWW Waiting;
    }

    /// <summary>
    /// The engine's side: the objects of the loaded scene, the running coroutines, the scenes the
    /// host registered and the frame loop. Callbacks posted from other threads (WebClient's) run
    /// on the frame loop, as on the engine's main thread.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Routine> s_routines = new List<Routine>();
        internal static bool s_building;
        internal static string s_activeScene = "";
        private static string s_pendingScene;
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        private static readonly FrameContext s_context = new FrameContext();

        /// <summary>Game time in seconds; each frame adds DeltaTime.</summary>
        public static double Time { get; private set; }
        public static double DeltaTime = 1.0 / 16;
        public static string PersistentDataPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ConfigApp");
        /// <summary>Overrides this machine's network state for Application.internetReachability.</summary>
        public static NetworkReachability? Reachability;

        public static void AddScene(string name, Action build)
        {
            s_scenes[name] = build;
        }
        internal static void LoadScene(string name)
        {
            if (s_scenes.ContainsKey(name))
                s_pendingScene = name;
            else
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
        }
        public static void Frame()
        {
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_context);
            try
            {
                // Game time grows by a fixed 1/16 s per frame, whatever the wall clock does,
                // unlike Unity's measured frame time, so a WaitForSeconds(1) resumes on the 16th
                // frame after the one it was yielded in.
                Time += DeltaTime;
                Routine[] running = s_routines.ToArray();
                s_context.Run();
                if (s_pendingScene != null)
                    SwitchScene();
                // Only Start is sent, and no Update or LateUpdate is ever called, unlike Unity,
                // which calls them on enabled scripts every frame.
                foreach (GameObject go in s_objects.ToArray())
                    foreach (MonoBehaviour behaviour in go.m_components.OfType<MonoBehaviour>().ToArray())
                        if (behaviour.m_live && !behaviour.m_started)
                        {
                            behaviour.m_started = true;
                            Send(behaviour, "Start");
                        }
                foreach (Routine routine in running)
                    if (s_routines.Contains(routine) && Time >= routine.ResumeAt && (routine.Waiting == null || routine.Waiting.isDone))
                        Step(routine);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
        /// <summary>Runs frames until done says so, at most maxFrames; returns done's last word.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                Frame();
                Thread.Sleep(1);
            }
            return done();
        }
        private static void SwitchScene()
        {
            string name = s_pendingScene;
            s_pendingScene = null;
            foreach (GameObject go in s_objects.ToArray())
                if (go.transform.parent == null)
                    Kill(go);
            s_activeScene = name;
            s_building = true;
            try
            {
                s_scenes[name]();
            }
            finally
            {
                s_building = false;
            }
            foreach (GameObject go in s_objects.ToArray())
                if (go.transform.parent == null && go.activeSelf)
                    Activate(go, true);
        }
        internal static void Activate(GameObject go, bool on)
        {
            foreach (MonoBehaviour behaviour in go.m_components.OfType<MonoBehaviour>().ToArray())
            {
                if (on)
                {
                    behaviour.Wake();
                }
                else
                {
                    behaviour.Refresh();
                    behaviour.StopAllCoroutines();
                }
            }
            for (int i = 0; i < go.transform.childCount; i++)
                if (go.transform.GetChild(i).gameObject.activeSelf)
                    Activate(go.transform.GetChild(i).gameObject, on);
        }
        internal static void Kill(GameObject go)
        {
            if (go.m_destroyed)
                return;
            while (go.transform.childCount > 0)
            {
                GameObject child = go.transform.GetChild(0).gameObject;
                child.transform.SetParent(null);
                Kill(child);
            }
            MonoBehaviour[] behaviours = go.m_components.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
                behaviour.Refresh(false);
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.StopAllCoroutines();
                if (behaviour.m_awake)
                    Send(behaviour, "OnDestroy");
            }
            foreach (Component component in go.m_components)
                component.m_destroyed = true;
            go.m_destroyed = true;
            go.transform.SetParent(null);
            s_objects.Remove(go);
        }
        /// <summary>
        /// Calls a message by name; an exception it throws is logged. Returns whether the target
        /// has it.
        /// </summary>
        internal static bool Send(object target, string method, object value = null)
        {
            MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info == null)
                return false;
            try
            {
                info.Invoke(target, info.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
        internal static void StartRoutine(MonoBehaviour owner, IEnumerator body)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return;
            }
            Routine routine = new Routine { Owner = owner, Body = body };
            s_routines.Add(routine);
            Step(routine);
        }
        private static void Step(Routine routine)
        {
            bool more;
            try
            {
                more = routine.Body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                s_routines.Remove(routine);
                return;
            }
            object current = routine.Body.Current;
            // Any other yielded value, a nested coroutine included, waits just one frame here,
            // whereas Unity waits for a yielded coroutine to finish.
            routine.ResumeAt = current is WaitForSeconds wait ? Time + wait.m_seconds : 0;
            routine.Waiting = current as WWW;
        }
        internal static bool IsSerialized(FieldInfo field)
        {
            return field != null && (field.IsPublic || field.IsDefined(typeof(SerializeField)));
        }

        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> m_queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                m_queue.Enqueue((callback, state));
            }
            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
            public void Run()
            {
                while (m_queue.TryDequeue(out var item))
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets a serialized field (public or [SerializeField]) as the engine's serializer does when it
    /// loads a scene.
    /// </summary>
    public static class Inspector
    {
        public static T Set<T>(this T target, string field, object value)
        {
            FieldInfo info = null;
            for (Type type = target.GetType(); info == null && type != null; type = type.BaseType)
                info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (!Engine.IsSerialized(info))
                throw new ArgumentException(field + " is not a serialized field of " + target.GetType().Name);
            info.SetValue(target, value);
            return target;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = Engine.s_activeScene };
        }
        public static void LoadScene(string sceneName)
        {
            Engine.LoadScene(sceneName);
        }
        public static void LoadSceneAsync(string sceneName)
        {
            // Does the same as LoadScene here: it returns no AsyncOperation and builds the whole
            // scene in one frame, unlike Unity.
            Engine.LoadScene(sceneName);
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }
        public void Invoke()
        {
            foreach (UnityAction call in m_listeners.ToArray())
                call();
        }
    }
}
