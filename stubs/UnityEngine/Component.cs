// Stand-in for the Unity engine's Component and Behaviour: the link to the game object and the enabled flag.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.transform; } }

        internal override string GetName() { return m_gameObject != null ? m_gameObject.name : base.GetName(); }

        internal override void SetName(string a_name)
        {
            if (m_gameObject != null)
                m_gameObject.name = a_name;
            else
                base.SetName(a_name);
        }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

        public void SendMessage(string a_methodName) { m_gameObject.SendMessage(a_methodName, null); }

        public void SendMessage(string a_methodName, object a_value) { m_gameObject.SendMessage(a_methodName, a_value); }
    }

    public class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb != null)
                    mb.EnabledChanged();
            }
        }
    }
}
