// Stand-in for the Unity engine: Camera, which keeps its viewport rect and renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.s_scene)
                {
                    Camera camera = go.GetComponent<Camera>();
                    if (camera != null && camera.enabled && go.CompareTag("MainCamera") && go.activeInHierarchy)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public static Camera current
        {
            get { return main; }
        }
    }
}
