// Stand-in for the Unity engine: an animator, which keeps its parameters and animates nothing.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();

        public static int StringToHash(string name)
        {
            // CRC-32 of the name, as Unity's.
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return (int)~crc;
        }

        public void SetBool(int id, bool value)
        {
            m_bools[id] = value;
        }
    }
}
