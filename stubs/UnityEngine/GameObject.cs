// Stand-in for the Unity engine's GameObject: components, activation with lifecycle messages, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_keepOnLoad;
        private bool m_activeSelf = true;
        private readonly Transform m_transform;

        /// <summary>
        /// Unity rejects layers outside 0 to 31 with an error; this setter keeps any int.
        /// </summary>
        public int layer { get; set; }

        public GameObject(string a_name)
        {
            name = a_name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineHost.Register(this);
        }

        public Transform transform { get { return m_transform; } }

        public bool activeSelf { get { return m_activeSelf; } }

        // Not Unity API (LevelSerializer uses it): kept across scene loads, its root given to DontDestroyOnLoad.
        public bool IsPersistent
        {
            get
            {
                Transform root = m_transform;
                while (!ReferenceEquals(root.m_parent, null))
                    root = root.m_parent;
                return root.m_gameObject.m_keepOnLoad;
            }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf)
                    return false;
                Transform parent = m_transform.m_parent;
                return ReferenceEquals(parent, null) || parent.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool a_value)
        {
            if (m_destroyed || m_activeSelf == a_value)
                return;
            ChangeHierarchy(this, () => m_activeSelf = a_value);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t && !c.m_destroyed)
                    return t;
            return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type a_type)
        {
            Component c = (Component)Activator.CreateInstance(a_type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                EngineHost.Register(mb);
                if (activeInHierarchy)
                    mb.Activate();
            }
            return c;
        }

        public void SendMessage(string a_methodName)
        {
            SendMessage(a_methodName, null);
        }

        // Calls the named method (private ones too) on every script of an active object.
        public void SendMessage(string a_methodName, object a_value)
        {
            if (!activeInHierarchy)
                return;
            foreach (Component c in m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed)
                    continue;
                var method = Messages.FindAny(mb.GetType(), a_methodName);
                // A method that no script has is skipped silently, whereas Unity's SendMessage by
                // default logs an error when nothing receives it.
                if (method != null)
                    Messages.Invoke(mb, method, method.GetParameters().Length == 1 ? new[] { a_value } : null);
            }
        }

        // This object and its descendants, parents first.
        internal List<GameObject> Subtree()
        {
            var result = new List<GameObject> { this };
            for (int i = 0; i < result.Count; i++)
                foreach (Transform child in result[i].m_transform.m_children)
                    result.Add(child.m_gameObject);
            return result;
        }

        // Applies a change that may alter activeInHierarchy below a_root, then sends the
        // Awake/OnEnable or OnDisable messages to the objects whose state changed.
        internal static void ChangeHierarchy(GameObject a_root, Action a_change)
        {
            List<GameObject> objects = a_root.Subtree();
            bool[] before = new bool[objects.Count];
            for (int i = 0; i < objects.Count; i++)
                before[i] = objects[i].activeInHierarchy;
            a_change();
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject go = objects[i];
                bool now = go.activeInHierarchy;
                if (now == before[i])
                    continue;
                foreach (Component c in go.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.m_destroyed)
                        continue;
                    if (now && go.activeInHierarchy)
                        mb.Activate();
                    else if (!now)
                        mb.Deactivate();
                }
            }
        }
    }
}
