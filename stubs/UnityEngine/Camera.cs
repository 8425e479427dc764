// Stand-in for the Unity engine: Camera, which keeps its viewport rect and renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        // Unity's default perspective camera: vertical field of view 60 degrees.
        internal Ray ScreenPointToRay(Vector3 position)
        {
            float w = rect.width * Screen.width;
            float h = rect.height * Screen.height;
            float tan = (float)System.Math.Tan(System.Math.PI / 6.0);
            Vector3 local = new Vector3(((position.x - rect.x * Screen.width) / w * 2f - 1f) * tan * w / h, ((position.y - rect.y * Screen.height) / h * 2f - 1f) * tan, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float w = rect.width * Screen.width;
            float h = rect.height * Screen.height;
            float tan = (float)System.Math.Tan(System.Math.PI / 6.0);
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(rect.x * Screen.width + (local.x / (local.z * tan * w / h) + 1f) * w / 2f, rect.y * Screen.height + (local.y / (local.z * tan) + 1f) * h / 2f, local.z);
        }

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
            // Always gives the main camera, unlike Unity, where Camera.current is the camera now
            // rendering and is null otherwise.
            get { return main; }
        }
    }
}
