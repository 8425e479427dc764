// Stand-in for the Unity engine: colliders and ray casts against the box colliders of the scene.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction / Mathf.Sqrt(Vector3.Dot(direction, direction));
        }

        public Vector3 origin { get; set; }

        /// <summary>
        /// Values set here are stored as given, while Unity's direction setter normalizes them as
        /// this constructor does.
        /// </summary>
        public Vector3 direction { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public float distance { get; internal set; }
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 2;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            bool hit = false;
            foreach (GameObject go in GameObject.s_scene)
            {
                if (!go.activeInHierarchy || go.layer == IgnoreRaycastLayer)
                {
                    continue;
                }
                // Only box colliders are tested, while Unity's Raycast also hits sphere, capsule,
                // mesh and the other collider types.
                foreach (BoxCollider box in go.GetComponents<BoxCollider>())
                {
                    float d = Intersect(ray, box);
                    if (box.enabled && d >= 0f && d <= distance && (!hit || d < hitInfo.distance))
                    {
                        hit = true;
                        hitInfo.collider = box;
                        hitInfo.distance = d;
                    }
                }
            }
            return hit;
        }

        static float Intersect(Ray ray, BoxCollider box)
        {
            Vector3 o = box.transform.InverseTransformPoint(ray.origin);
            Vector3 d = box.transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = box.center - box.size / 2f;
            Vector3 max = box.center + box.size / 2f;
            float[] origin = { o.x, o.y, o.z };
            float[] dir = { d.x, d.y, d.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (dir[i] == 0f)
                {
                    if (origin[i] < lo[i] || origin[i] > hi[i])
                    {
                        return -1f;
                    }
                    continue;
                }
                float t1 = (lo[i] - origin[i]) / dir[i];
                float t2 = (hi[i] - origin[i]) / dir[i];
                enter = Mathf.Max(enter, Mathf.Min(t1, t2));
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            return enter <= exit ? enter : -1f;
        }
    }
}
