// Stand-in for the Unity engine: a 4x4 transformation matrix (row, column fields as Unity's).
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity
        {
            get { return new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f }; }
        }

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            // The columns of the rotation matrix, each scaled by its axis.
            Vector3 right = q * new Vector3(s.x, 0f, 0f);
            Vector3 up = q * new Vector3(0f, s.y, 0f);
            Vector3 forward = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = right.x, m01 = up.x, m02 = forward.x, m03 = pos.x,
                m10 = right.y, m11 = up.y, m12 = forward.y, m13 = pos.y,
                m20 = right.z, m21 = up.z, m22 = forward.z, m23 = pos.z,
                m33 = 1f
            };
        }

        public Vector3 MultiplyPoint(Vector3 v)
        {
            float w = 1f / (m30 * v.x + m31 * v.y + m32 * v.z + m33);
            return new Vector3(
                (m00 * v.x + m01 * v.y + m02 * v.z + m03) * w,
                (m10 * v.x + m11 * v.y + m12 * v.z + m13) * w,
                (m20 * v.x + m21 * v.y + m22 * v.z + m23) * w);
        }
    }
}
