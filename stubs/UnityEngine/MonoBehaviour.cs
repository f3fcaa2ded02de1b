// Stand-in for the Unity engine's MonoBehaviour: lifecycle messages found by reflection, coroutines, print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_onEnabled; // OnEnable sent and no OnDisable since

        public Camera camera { get { return GetComponent<Camera>(); } }

        public static void print(object a_message) { Debug.Log(a_message); }

        // Runs the routine to its first yield now; refused on an inactive object.
        public Coroutine StartCoroutine(IEnumerator a_routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("No coroutine on the inactive object " + name);
                return null;
            }
            var coroutine = new Coroutine(this, a_routine);
            EngineHost.AddCoroutine(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopAllCoroutines() { EngineHost.StopCoroutines(this); }


        internal void Send(string a_message) { Messages.Send(this, a_message); }

        internal void Activate()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                Send("Awake");
            }
            if (enabled && !m_onEnabled && !m_destroyed && gameObject.activeInHierarchy)
            {
                m_onEnabled = true;
                Send("OnEnable");
            }
        }

        internal void Deactivate()
        {
            EngineHost.StopCoroutines(this);
            if (m_onEnabled)
            {
                m_onEnabled = false;
                Send("OnDisable");
            }
        }

        internal void RunStart()
        {
            m_started = true;
            MethodInfo method = Messages.Find(GetType(), "Start", 0);
            if (method == null)
                return;
            object result = Messages.Invoke(this, method, null);
            if (result is IEnumerator routine)
                StartCoroutine(routine);
        }
    }

    // Finds the engine's messages by name on a script's class and its base classes, private ones too.
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

        // a_paramCount -1: any method of that name taking at most one parameter.
        public static MethodInfo Find(Type a_type, string a_name, int a_paramCount)
        {
            var key = (a_type, a_name, a_paramCount);
            if (s_cache.TryGetValue(key, out MethodInfo cached))
                return cached;
            MethodInfo found = null;
            for (Type t = a_type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != a_name || m.IsGenericMethodDefinition)
                        continue;
                    int count = m.GetParameters().Length;
                    if (count == a_paramCount || (a_paramCount < 0 && count <= 1))
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_cache[key] = found;
            return found;
        }

        public static MethodInfo FindAny(Type a_type, string a_name) { return Find(a_type, a_name, -1); }

        public static void Send(MonoBehaviour a_target, string a_name)
        {
            MethodInfo method = Find(a_target.GetType(), a_name, 0);
            if (method != null)
                Invoke(a_target, method, null);
        }

        public static void Send(MonoBehaviour a_target, string a_name, object a_arg)
        {
            MethodInfo method = Find(a_target.GetType(), a_name, 1);
            if (method != null)
                Invoke(a_target, method, new[] { a_arg });
        }

        // As in the engine, an exception in a script is logged and the frame goes on.
        public static object Invoke(object a_target, MethodInfo a_method, object[] a_args)
        {
            try
            {
                return a_method.Invoke(a_target, a_args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_owner;
        private readonly IEnumerator m_routine;
        internal bool m_done;
        private object m_wait;
        private int m_frame;
        private float m_resumeTime;

        internal Coroutine(MonoBehaviour a_owner, IEnumerator a_routine)
        {
            m_owner = a_owner;
            m_routine = a_routine;
        }

        internal bool Ready()
        {
            if (EngineHost.Frame <= m_frame)
                return false;
            if (m_wait is WaitForSeconds)
                return Time.time >= m_resumeTime;
            if (m_wait is WWW www)
                return www.isDone;
            // Anything else yielded, including a Coroutine, resumes on the next frame here, unlike
            // Unity, where yielding a Coroutine waits until that coroutine has finished.
            return true;
        }

        internal void Advance()
        {
            try
            {
                if (!m_routine.MoveNext())
                {
                    m_done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                m_done = true;
                Debug.LogException(e);
                return;
            }
            object yielded = m_routine.Current;
            m_wait = yielded;
            m_frame = EngineHost.Frame;
            if (yielded is WaitForSeconds wait)
                m_resumeTime = Time.time + wait.m_seconds;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }
}
