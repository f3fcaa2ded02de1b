// Stand-in for the Unity engine's player loop and scene manager: the host's side (the only non-Unity API).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        private static readonly HashSet<KeyCode> s_pendingKeys = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> s_frameKeys = new HashSet<KeyCode>();
        internal static string s_pendingScene;

        internal static int Frame { get; private set; }

        public static bool HasQuit { get; internal set; }

        public static List<string> Log { get; } = new List<string>();

        public static event Action<string> LogWritten;

        public static event Action<string> SceneLoaded;

        public static string DeviceId { get; set; } = DefaultDeviceId();

        public static IEnumerable<GameObject> Objects
        {
            get { return s_objects.Where(g => !g.m_destroyed).ToList(); }
        }

        private static string DefaultDeviceId()
        {
            byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public static void Reset(string persistentDataPath)
        {
            foreach (GameObject go in s_objects.ToList())
                if (!go.m_destroyed && ReferenceEquals(go.transform.m_parent, null))
                    DestroyNow(go);
            foreach (GameObject go in s_objects) // made by OnDestroy messages meanwhile
            {
                foreach (Component c in go.m_components)
                    c.m_destroyed = true;
                go.m_destroyed = true;
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_scenes.Clear();
            s_pendingKeys.Clear();
            s_frameKeys.Clear();
            s_pendingScene = null;
            Log.Clear();
            Frame = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            HasQuit = false;
            Application.loadedLevelName = "";
            Application.persistentDataPath = persistentDataPath;
            Directory.CreateDirectory(persistentDataPath);
            PlayerPrefs.Load();
        }

        public static void RegisterScene(string name, Action build) { s_scenes[name] = build; }

        // Destroys every object not kept by DontDestroyOnLoad, then builds the scene.
        public static void LoadScene(string name)
        {
            if (!s_scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("No scene named " + name);
                return;
            }
            foreach (GameObject go in s_objects.ToList())
                if (!go.m_destroyed && ReferenceEquals(go.transform.m_parent, null) && !go.m_keepOnLoad)
                    DestroyNow(go);
            Application.loadedLevelName = name;
            Write("Scene: " + name);
            build();
            SceneLoaded?.Invoke(name);
        }

        /// <summary>
        /// Time.deltaTime is whatever the caller passes, not measured frame time as in Unity, so
        /// stepping by 0.02 gives exactly 0.02 per frame and Time.time grows by that sum.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            s_frameKeys.Clear();
            s_frameKeys.UnionWith(s_pendingKeys);
            s_pendingKeys.Clear();
            s_objects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);

            MonoBehaviour[] behaviours = s_behaviours.ToArray();
            foreach (MonoBehaviour mb in behaviours)
                if (!mb.m_started && IsRunning(mb))
                    mb.RunStart();
            foreach (MonoBehaviour mb in behaviours)
                if (mb.m_started && IsRunning(mb))
                    mb.Send("Update");
            foreach (Coroutine c in s_coroutines.ToArray())
                if (!c.m_done && !c.m_owner.m_destroyed && c.m_owner.gameObject.activeInHierarchy && c.Ready())
                    c.Advance();
            foreach (MonoBehaviour mb in behaviours)
                if (mb.m_started && IsRunning(mb))
                    mb.Send("LateUpdate");

            while (s_destroyQueue.Count > 0)
            {
                Object[] queued = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object obj in queued)
                    DestroyNow(obj);
            }
            if (s_pendingScene != null)
            {
                string scene = s_pendingScene;
                s_pendingScene = null;
                LoadScene(scene);
            }
            s_frameKeys.Clear();
        }

        // Frames of frameSeconds, paced in real time, until Application.Quit; beforeFrame runs before each.
        public static void Run(float frameSeconds, Action beforeFrame = null)
        {
            var clock = Stopwatch.StartNew();
            double next = 0.0;
            while (!HasQuit)
            {
                beforeFrame?.Invoke();
                Step(frameSeconds);
                next += frameSeconds;
                double wait = next - clock.Elapsed.TotalSeconds;
                if (wait > 0.0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
                else
                    next = clock.Elapsed.TotalSeconds; // behind: don't try to catch up
            }
        }

        public static void PressKey(KeyCode key) { s_pendingKeys.Add(key); }

        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.gameObject.activeInHierarchy)
                    Messages.Send(mb, "OnApplicationPause", paused);
        }

        /// <summary>
        /// Unity's GameObject.Find also accepts a slash-separated hierarchy path; here the name is
        /// compared whole, so such a path finds nothing.
        /// </summary>
        public static GameObject Find(string name)
        {
            return s_objects.FirstOrDefault(g => !g.m_destroyed && g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// Behaviour.enabled is fixed at true in these stubs, so unlike Unity a script can't be
        /// switched off on its own; only its object's activation or destruction stops it.
        /// </summary>
        private static bool IsRunning(MonoBehaviour a_mb)
        {
            return !a_mb.m_destroyed && a_mb.enabled && a_mb.m_awoken && a_mb.gameObject.activeInHierarchy;
        }

        internal static void Write(string a_line)
        {
            Log.Add(a_line);
            LogWritten?.Invoke(a_line);
        }

        internal static void Register(GameObject a_go) { s_objects.Add(a_go); }

        internal static void Register(MonoBehaviour a_mb) { s_behaviours.Add(a_mb); }

        internal static void AddCoroutine(Coroutine a_coroutine) { s_coroutines.Add(a_coroutine); }

        internal static void StopCoroutines(MonoBehaviour a_owner)
        {
            foreach (Coroutine c in s_coroutines)
                if (ReferenceEquals(c.m_owner, a_owner))
                    c.m_done = true;
        }

        internal static void QueueDestroy(Object a_obj) { s_destroyQueue.Add(a_obj); }

        internal static void DestroyNow(Object a_obj)
        {
            if (a_obj.m_destroyed)
                return;
            if (a_obj is GameObject go)
                DestroyGameObject(go);
            else if (a_obj is Component c)
                DestroyComponent(c);
            else
                a_obj.m_destroyed = true;
        }

        /// <summary>
        /// Unity refuses to destroy a Transform and logs an error; this stub has no such check and
        /// removes a Transform like any other component.
        /// </summary>
        private static void DestroyComponent(Component a_component)
        {
            if (a_component is MonoBehaviour mb)
            {
                mb.Deactivate();
                if (mb.m_awoken && !mb.m_destroyed)
                    mb.Send("OnDestroy");
            }
            a_component.m_destroyed = true;
            a_component.gameObject.m_components.Remove(a_component);
        }

        // OnDisable to the whole hierarchy, then OnDestroy, then everything is gone.
        private static void DestroyGameObject(GameObject a_go)
        {
            List<GameObject> objects = a_go.Subtree();
            foreach (GameObject go in objects)
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_destroyed)
                        mb.Deactivate();
            foreach (GameObject go in objects)
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_awoken)
                        mb.Send("OnDestroy");
            foreach (GameObject go in objects)
            {
                foreach (Component c in go.m_components)
                    c.m_destroyed = true;
                go.m_destroyed = true;
            }
            Transform parent = a_go.transform.m_parent;
            if (!ReferenceEquals(parent, null))
                parent.m_children.Remove(a_go.transform);
        }
    }
}
