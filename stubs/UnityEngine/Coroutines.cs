// Stand-in for the Unity engine: coroutines and the instructions they yield, resumed once per frame by Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds)
        {
            m_seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_running = new List<Coroutine>();

        readonly MonoBehaviour m_owner;
        readonly IEnumerator m_routine;
        readonly string m_methodName;
        object m_wait;
        float m_resumeTime;
        int m_frame;
        bool m_done;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_routine = routine;
            m_methodName = methodName;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine(owner, routine, methodName);
            s_running.Add(c);
            c.Step();
            return c;
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                if (ReferenceEquals(c.m_owner, owner) && (methodName == null || c.m_methodName == methodName))
                {
                    c.m_done = true;
                    s_running.Remove(c);
                }
            }
        }

        internal static void Clear()
        {
            s_running.Clear();
        }

        internal static void ResumeAll()
        {
            foreach (Coroutine c in s_running.ToArray())
            {
                bool ready = c.m_wait is Coroutine ? ((Coroutine)c.m_wait).m_done : Time.time >= c.m_resumeTime;
                if (!c.m_done && c.m_frame < Engine.s_frame && ready)
                {
                    c.Step();
                }
            }
        }

        void Step()
        {
            m_frame = Engine.s_frame;
            bool more;
            try
            {
                more = m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (m_done)
            {
                return;
            }
            if (more)
            {
                m_wait = m_routine.Current;
                m_resumeTime = m_wait is WaitForSeconds ? Time.time + ((WaitForSeconds)m_wait).m_seconds : 0f;
                return;
            }
            m_done = true;
            s_running.Remove(this);
            foreach (Coroutine waiter in s_running.ToArray())
            {
                if (waiter.m_wait == this && !waiter.m_done)
                {
                    waiter.Step();
                }
            }
        }
    }
}
