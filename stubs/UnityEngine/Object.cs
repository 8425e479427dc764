// Stand-in for the Unity engine: Object, the base of every engine object (identity, destruction, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextID;
        static readonly List<Object> s_pendingDestroy = new List<Object>();

        readonly int m_instanceID = ++s_nextID;
        string m_name = "";
        internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int GetInstanceID()
        {
            return m_instanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj) && !s_pendingDestroy.Contains(obj))
            {
                s_pendingDestroy.Add(obj);
            }
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            // A Transform is removed like any other component in this stub, while Unity refuses to
            // destroy a Transform.
            if (obj is GameObject)
            {
                ((GameObject)obj).DestroyTree();
            }
            else if (obj is Component)
            {
                ((Component)obj).gameObject.RemoveComponent((Component)obj);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        /// <summary>
        /// Does nothing in this stub, while Unity keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal static void PerformDestroys()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object obj = s_pendingDestroy[0];
                s_pendingDestroy.RemoveAt(0);
                DestroyImmediate(obj);
            }
        }

        internal static void ClearDestroys()
        {
            s_pendingDestroy.Clear();
        }

        public static Object[] FindSceneObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in GameObject.s_scene)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.m_components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        found.Add(c);
                    }
                }
            }
            return found.ToArray();
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, true, position, rotation);
        }

        static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            List<GameObject> tree = new List<GameObject>();
            GameObject root = CloneTree(source, null, map, tree);
            root.name = source.name + "(Clone)";
            root.transform.localPosition = place ? position : source.transform.position;
            root.transform.localRotation = place ? rotation : source.transform.rotation;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.m_components.ToArray())
                {
                    c.Refresh();
                }
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> tree)
        {
            GameObject go = new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.m_activeSelf = source.m_activeSelf;
            go.transform.CopyLocal(source.transform, parent);
            map[source] = go;
            map[source.transform] = go.transform;
            tree.Add(go);
            foreach (Component c in source.m_components)
            {
                if (!(c is Transform))
                {
                    Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_gameObject = go;
                    go.m_components.Add(copy);
                    map[c] = copy;
                }
            }
            foreach (Transform child in source.transform.m_children)
            {
                CloneTree(child.gameObject, go.transform, map, tree);
            }
            return go;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Component) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
                {
                    continue;
                }
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine || IsSerialized(f))
                    {
                        f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsSerializable(f.FieldType))
            {
                return false;
            }
            if (f.IsPublic)
            {
                return true;
            }
            foreach (CustomAttributeData a in f.GetCustomAttributesData())
            {
                if (a.AttributeType.Name == "SerializeField")
                {
                    return true;
                }
            }
            return false;
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            }
            if (t.Assembly == typeof(Object).Assembly && t.IsValueType)
            {
                return true;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Object)
            {
                Object clone;
                return map.TryGetValue((Object)value, out clone) ? clone : value;
            }
            Type t = value.GetType();
            if (value is Array)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(CopyValue(source.GetValue(i), map, depth), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map, depth));
                }
                return copy;
            }
            if (!IsSerializable(t))
            {
                return value;
            }
            if (depth >= 7)
            {
                return null;
            }
            object result = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            for (Type level = t; level != typeof(object); level = level.BaseType)
            {
                foreach (FieldInfo f in level.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f))
                    {
                        f.SetValue(result, CopyValue(f.GetValue(value), map, depth + 1));
                    }
                }
            }
            return result;
        }
    }
}
