// Stand-in for the Unity engine: a font, kept with its material.
namespace UnityEngine
{
    public class Font : Object
    {
        public Material material { get; set; }
    }
}
