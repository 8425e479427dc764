// Stand-in for the Unity engine: GameObject, its components, the scene's object list and messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_scene = new List<GameObject>();

        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_prefab;
        readonly Transform m_transform;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            s_scene.Add(this);
            tag = "Untagged";
        }

        internal static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.MakePrefab();
            return go;
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        /// <summary>
        /// Any string is accepted here, while Unity rejects a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// Any int is accepted here, while Unity allows only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            m_activeSelf = value;
            RefreshTree();
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(string className)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type != null && type.Name == className && typeof(Component).IsAssignableFrom(type))
                    {
                        return AddComponent(type);
                    }
                }
            }
            Debug.LogError("AddComponent: no component class named " + className);
            return null;
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(a.m_Type0) == null)
                {
                    AddComponent(a.m_Type0);
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            c.Refresh();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)GetComponent(typeof(T));
        }

        public T[] GetComponents<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component c in m_components)
            {
                if (c is T)
                {
                    found.Add((T)c);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Tree(true))
            {
                found.AddRange(go.GetComponents<T>());
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Deliver(activeInHierarchy ? new List<GameObject> { this } : new List<GameObject>(), methodName, value, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Deliver(Tree(true), methodName, parameter, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            Deliver(Tree(true), methodName, null, options);
        }

        static void Deliver(List<GameObject> targets, string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in targets)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c is MonoBehaviour && !c.m_destroyed && ((MonoBehaviour)c).Call(methodName, value))
                    {
                        received = true;
                    }
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>
        /// Matches the whole name only, while Unity also accepts a path through the hierarchy such
        /// as "a/b".
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in s_scene)
            {
                if (go.name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            foreach (GameObject go in s_scene)
            {
                if (go.tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindWithTag(tag);
        }

        List<GameObject> Tree(bool activeOnly)
        {
            List<GameObject> tree = new List<GameObject>();
            if (!activeOnly || activeInHierarchy)
            {
                AddTree(tree, activeOnly);
            }
            return tree;
        }

        void AddTree(List<GameObject> tree, bool activeOnly)
        {
            tree.Add(this);
            foreach (Transform child in m_transform.m_children)
            {
                if (!activeOnly || child.gameObject.m_activeSelf)
                {
                    child.gameObject.AddTree(tree, activeOnly);
                }
            }
        }

        internal void RefreshTree()
        {
            foreach (GameObject go in Tree(false))
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    c.Refresh();
                }
            }
        }

        internal void MakePrefab()
        {
            foreach (GameObject go in Tree(false))
            {
                go.m_prefab = true;
                s_scene.Remove(go);
            }
        }

        internal void RemoveComponent(Component c)
        {
            c.Kill();
            c.m_destroyed = true;
            m_components.Remove(c);
        }

        internal void DestroyTree()
        {
            List<GameObject> tree = Tree(false);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    c.Kill();
                }
            }
            if (m_transform.parent != null)
            {
                m_transform.parent.m_children.Remove(m_transform);
                m_transform.m_parent = null;
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components)
                {
                    c.m_destroyed = true;
                }
                go.m_destroyed = true;
                s_scene.Remove(go);
            }
        }

        internal static List<MonoBehaviour> SceneBehaviours()
        {
            List<MonoBehaviour> found = new List<MonoBehaviour>();
            foreach (GameObject go in s_scene)
            {
                if (go.activeInHierarchy)
                {
                    foreach (Component c in go.m_components)
                    {
                        if (c is MonoBehaviour)
                        {
                            found.Add((MonoBehaviour)c);
                        }
                    }
                }
            }
            return found;
        }
    }
}
