// Stand-in for the Unity engine: the log, printed to standard output with its level.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[Log] " + message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("[Exception] " + exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
            // Debug lines are drawn in the editor's scene view only; there is none here.
        }
    }
}
