// Stand-in for the Unity engine: the content of a GUI element.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }
}
