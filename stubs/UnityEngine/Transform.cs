// Stand-in for the Unity engine's Transform: local TRS, parent/child hierarchy, world values derived from the parents.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        // Keeps the world position, rotation and scale, as the engine does.
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (ReferenceEquals(m_parent, value))
                    return;
                for (Transform t = value; !ReferenceEquals(t, null); t = t.m_parent)
                    if (ReferenceEquals(t, this))
                        return; // can't become a child of its own descendant
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                GameObject.ChangeHierarchy(gameObject, () =>
                {
                    if (!ReferenceEquals(m_parent, null))
                        m_parent.m_children.Remove(this);
                    m_parent = value;
                    if (!ReferenceEquals(value, null))
                        value.m_children.Add(this);
                    Vector3 parentScale = ReferenceEquals(value, null) ? Vector3.one : value.lossyScale;
                    localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
                    rotation = worldRotation;
                    position = worldPosition;
                });
            }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(m_parent, null) ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = ReferenceEquals(m_parent, null) ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(m_parent, null) ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = ReferenceEquals(m_parent, null) ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return ReferenceEquals(m_parent, null) ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); }
        }

        // Turns around the axis given in local space.
        public void Rotate(Vector3 a_axis, float a_angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(a_angle, a_axis);
        }

        public void LookAt(Transform a_target)
        {
            Vector3 direction = a_target.position - position;
            if (direction != Vector3.zero)
                rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        private Vector3 TransformPoint(Vector3 a_local)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, a_local);
            return ReferenceEquals(m_parent, null) ? p : m_parent.TransformPoint(p);
        }

        private Vector3 InverseTransformPoint(Vector3 a_world)
        {
            Vector3 p = ReferenceEquals(m_parent, null) ? a_world : m_parent.InverseTransformPoint(a_world);
            p = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(p.x, localScale.x), Div(p.y, localScale.y), Div(p.z, localScale.z));
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
    }
}
