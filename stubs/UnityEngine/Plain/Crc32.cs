// Stand-in helper: the CRC-32 that Unity uses for Animator.StringToHash and that PNG files carry.
namespace UnityEngine
{
    internal static class Crc32
    {
        // Continues a running CRC (start with 0xFFFFFFFF, finish by inverting the bits).
        internal static uint Update(uint crc, byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= buffer[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }
    }
}
