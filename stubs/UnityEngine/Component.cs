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
    }

    public class Behaviour : Component
    {
        public bool enabled { get; } = true;
    }
}
