// Stand-in for the Unity engine: Transform, position, rotation and scale in a parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        /// <summary>
        /// The scale is the per-axis product of the local scales with rotation ignored, while
        /// Unity's lossyScale also takes rotated parents with non-uniform scale into account.
        /// </summary>
        internal Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Scale(m_parent.lossyScale, m_localScale); }
        }

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                if (m_parent != null)
                {
                    m_parent.m_children.Remove(this);
                }
                m_parent = value;
                if (value != null)
                {
                    value.m_children.Add(this);
                    Vector3 parentScale = value.lossyScale;
                    m_localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
                }
                else
                {
                    m_localScale = worldScale;
                }
                position = worldPosition;
                rotation = worldRotation;
                if (value != null && value.gameObject.m_prefab && !gameObject.m_prefab)
                {
                    gameObject.MakePrefab();
                }
                gameObject.RefreshTree();
            }
        }

        public int childCount
        {
            get { return m_children.Count; }
        }

        public int GetChildCount()
        {
            return m_children.Count;
        }

        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        /// <summary>
        /// Only direct children are matched, by exact name, while Unity's FindChild, like Find,
        /// also follows a slash-separated path to a deeper descendant.
        /// </summary>
        public Transform FindChild(string name)
        {
            foreach (Transform child in m_children)
            {
                if (child.name == name)
                {
                    return child;
                }
            }
            return null;
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position);
        }

        public void Translate(Vector3 translation)
        {
            position = position + rotation * translation;
        }

        public IEnumerator GetEnumerator()
        {
            return m_children.ToArray().GetEnumerator();
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = m_localPosition + m_localRotation * Scale(m_localScale, point);
            return m_parent == null ? p : m_parent.TransformPoint(p);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = m_parent == null ? point : m_parent.InverseTransformPoint(point);
            p = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(p.x / m_localScale.x, p.y / m_localScale.y, p.z / m_localScale.z);
        }

        internal void CopyLocal(Transform source, Transform parent)
        {
            m_localPosition = source.m_localPosition;
            m_localRotation = source.m_localRotation;
            m_localScale = source.m_localScale;
            m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(this);
            }
        }

        static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }
    }
}
