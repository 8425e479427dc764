// Stand-in for the Unity engine: marks a method for the inspector's context menu.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}
