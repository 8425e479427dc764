// Stand-in for the Unity engine: 3D text, which keeps its text and font and draws nothing.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
    }
}
