// Stand-in for the Unity engine: a text asset.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; set; } = "";
    }
}
