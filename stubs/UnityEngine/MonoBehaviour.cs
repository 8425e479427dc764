// Stand-in for the Unity engine: MonoBehaviour, the base of game scripts, and the calling of their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string, Type), MethodInfo> s_methods = new Dictionary<(Type, string, Type), MethodInfo>();

        internal bool m_awake;
        internal bool m_live;
        internal bool m_started;
        internal bool m_dying;
        internal int m_guiDepth;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutine.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            // A name with no matching method makes the next line throw a NullReferenceException
            // here, where Unity logs an error and starts no coroutine.
            MethodInfo method = FindMethod(GetType(), methodName, value);
            object routine = method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new object[] { value }, null);
            return Coroutine.Start(this, (IEnumerator)routine, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            Coroutine.Stop(this, methodName);
        }

        internal override void Refresh()
        {
            if (m_gameObject == null || m_gameObject.m_prefab || m_destroyed)
            {
                return;
            }
            bool active = m_gameObject.activeInHierarchy && !m_dying;
            if (active && !m_awake)
            {
                m_awake = true;
                Call("Awake", null);
            }
            bool live = active && m_awake && enabled;
            if (live != m_live)
            {
                m_live = live;
                Call(live ? "OnEnable" : "OnDisable", null);
            }
            if (!active)
            {
                Coroutine.Stop(this, null);
            }
        }

        internal override void Kill()
        {
            m_dying = true;
            Refresh();
            if (m_awake)
            {
                Call("OnDestroy", null);
            }
        }

        internal bool Has(string message)
        {
            return FindMethod(GetType(), message, null) != null;
        }

        internal bool Call(string message, object value)
        {
            MethodInfo method = FindMethod(GetType(), message, value);
            if (method == null)
            {
                return false;
            }
            try
            {
                object result = method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new object[] { value }, null);
                // Any message that returns an IEnumerator is run as a coroutine here, Awake
                // included, which Unity does not run as a coroutine.
                if (result is IEnumerator)
                {
                    StartCoroutine((IEnumerator)result);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return true;
        }

        static MethodInfo FindMethod(Type type, string name, object value)
        {
            Type valueType = value == null ? null : value.GetType();
            (Type, string, Type) key = (type, name, valueType);
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found))
            {
                return found;
            }
            for (Type t = type; t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && valueType != null && ps[0].ParameterType.IsAssignableFrom(valueType))
                    {
                        found = m;
                        break;
                    }
                    if (ps.Length == 0 && found == null)
                    {
                        found = m;
                    }
                }
            }
            s_methods[key] = found;
            return found;
        }
    }
}
