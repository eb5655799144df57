// Stand-in for the Unity engine: Transform (parent/child hierarchy with local and world position, rotation and scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }

        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }

        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => m_LocalRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Transform parent { get => m_Parent; set => SetParent(value, true); }

        public int childCount => m_Children.Count;

        /// <summary>
        /// An index out of range throws the List's ArgumentOutOfRangeException here, while Unity
        /// throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => m_Children[index];

        public void SetAsFirstSibling()
        {
            // A root object is left where it is in this stub; Unity also reorders root objects and
            // moves this one to the front of its scene's root list.
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
                m_Parent.m_Children.Insert(0, this);
            }
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent) return;
            for (Transform t = parent; t != null; t = t.m_Parent)
            {
                if (t == this)
                {
                    Debug.LogError("SetParent: '" + name + "' cannot become a child of itself or of its own child.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
            }
            m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(this);
                gameObject.SetSceneRecursive(parent.gameObject.m_Scene);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? new Vector3(1f, 1f, 1f) : parent.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            Lifecycle.Refresh(gameObject);
        }

        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            Vector3 q = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Divide(q.x, m_LocalScale.x), Divide(q.y, m_LocalScale.y), Divide(q.z, m_LocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        static float Divide(float a, float b) => b == 0f ? 0f : a / b;
    }
}
