// Stand-in for the Unity engine: Engine, the frame loop that plays the part of Unity's player (not a Unity API).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal const float DeltaTime = 0.1f;
        internal static int s_frame;
        static readonly Queue<Event[]> s_input = new Queue<Event[]>();

        internal static Vector3 ScreenCentre
        {
            get { return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f); }
        }

        // button: 0 left, 1 right
        public static void Click(float x, float y, int button = 0)
        {
            Vector2 at = new Vector2(x, y);
            s_input.Enqueue(new Event[]
            {
                new Event { type = EventType.MouseDown, m_mouse = at, button = button },
                new Event { type = EventType.MouseUp, m_mouse = at, button = button },
            });
        }

        public static void PressKey(KeyCode key)
        {
            s_input.Enqueue(new Event[] { new Event { type = EventType.keyDown, keyCode = key } });
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        public static void Frame()
        {
            s_frame++;
            // Time moves a fixed tenth of a second per frame, and realtimeSinceStartup follows it.
            // In Unity, time advances by real elapsed time, and realtimeSinceStartup is wall-clock
            // time.
            Time.time = s_frame * DeltaTime;
            Time.realtimeSinceStartup = Time.time;
            Event[] events = s_input.Count > 0 ? s_input.Dequeue() : new Event[0];
            foreach (Event e in events)
            {
                if (e.isKey)
                {
                    Input.s_keys.Add(e.keyCode);
                    e.m_mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                }
                else
                {
                    Input.mousePosition = new Vector3(e.m_mouse.x, Screen.height - e.m_mouse.y, 0f);
                }
            }
            SendMouseEvents(events);
            List<MonoBehaviour> behaviours = GameObject.SceneBehaviours();
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.m_live && !b.m_started)
                {
                    b.m_started = true;
                    b.Call("Start", null);
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.m_live && b.m_started)
                {
                    b.Call("Update", null);
                }
            }
            // This loop never calls LateUpdate or FixedUpdate. Unity's player calls FixedUpdate on
            // its physics steps and LateUpdate after Update every frame.
            Coroutine.ResumeAll();
            // The main camera "renders": scripts on objects with a renderer get OnWillRenderObject.
            if (Camera.main != null)
            {
                foreach (MonoBehaviour b in GameObject.SceneBehaviours())
                {
                    if (b.m_live && b.GetComponent<Renderer>() != null)
                    {
                        b.Call("OnWillRenderObject", null);
                    }
                }
            }
            foreach (Event e in events)
            {
                OnGUI(e, true);
            }
            Vector2 mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            OnGUI(new Event { type = EventType.Repaint, m_mouse = mouse }, false);
            Event.current = null;
            Object.PerformDestroys();
            Input.s_keys.Clear();
        }

        // As Unity does before Update: a click (down and up at one place) on a collider seen by the main camera.
        static void SendMouseEvents(Event[] events)
        {
            Camera camera = Camera.main;
            RaycastHit hit;
            // Only the up event is raycast, so the down need not have hit the same collider, which
            // Unity requires for OnMouseUpAsButton. No other mouse messages, such as OnMouseDown
            // or OnMouseEnter, are sent.
            if (events.Any(e => e.type == EventType.MouseUp && e.button == 0) && camera != null
                && camera.rect.Contains(new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height))
                && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit, float.PositiveInfinity))
            {
                hit.collider.gameObject.SendMessage("OnMouseUpAsButton", null, SendMessageOptions.DontRequireReceiver);
            }
        }

        static void OnGUI(Event e, bool frontFirst)
        {
            IEnumerable<MonoBehaviour> scripts = GameObject.SceneBehaviours().Where(b => b.m_started && b.Has("OnGUI"));
            scripts = frontFirst ? scripts.OrderBy(b => b.m_guiDepth) : scripts.OrderByDescending(b => b.m_guiDepth);
            foreach (MonoBehaviour b in scripts.ToList())
            {
                if (b.m_live)
                {
                    Event.current = e;
                    GUI.BeginOnGUI(b.m_guiDepth);
                    b.Call("OnGUI", null);
                    b.m_guiDepth = GUI.depth;
                }
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_scene.ToArray())
            {
                if (go.transform.parent == null)
                {
                    Object.DestroyImmediate(go);
                }
            }
            Object.ClearDestroys();
            Coroutine.Clear();
            s_input.Clear();
            Input.s_keys.Clear();
            Input.mousePosition = ScreenCentre;
            s_frame = 0;
            Time.time = 0f;
            Time.realtimeSinceStartup = 0f;
            Event.current = null;
            GUI.ResetState();
            Resources.ClearCache();
        }
    }
}
