// Stand-in for the Unity engine's Object: names, destroyed-is-null comparisons, Destroy, DontDestroyOnLoad.
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string m_name = "";
        internal bool m_destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string a_name) { m_name = a_name ?? ""; }

        private static bool IsNull(Object a_obj)
        {
            return ReferenceEquals(a_obj, null) || a_obj.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object a_obj) { return !IsNull(a_obj); }

        public override bool Equals(object a_other)
        {
            if (a_other == null)
                return IsNull(this);
            Object other = a_other as Object;
            return !ReferenceEquals(other, null) && this == other;
        }

        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // Deferred to the end of the frame.
        public static void Destroy(Object a_obj)
        {
            if (!IsNull(a_obj))
                EngineHost.QueueDestroy(a_obj);
        }

        public static void DestroyImmediate(Object a_obj)
        {
            if (!IsNull(a_obj))
                EngineHost.DestroyNow(a_obj);
        }

        public static void DontDestroyOnLoad(Object a_obj)
        {
            GameObject go = a_obj as GameObject;
            if (ReferenceEquals(go, null) && a_obj is Component)
                go = ((Component)a_obj).gameObject;
            if (!IsNull(go))
                go.m_keepOnLoad = true;
        }
    }
}
