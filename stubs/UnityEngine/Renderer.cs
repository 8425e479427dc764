// Stand-in for the Unity engine: a renderer, which keeps its materials and draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material[] materials { get; set; } = new Material[0];

        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length > 0)
                {
                    materials[0] = value;
                }
                else
                {
                    materials = new Material[] { value };
                }
            }
        }
    }
}
