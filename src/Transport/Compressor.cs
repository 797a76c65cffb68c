/*
 * Base for diff compressors; TryCompress reports a gain only when the diff is strictly shorter
 * than the target.
 */
using UnityEngine;

namespace Transport
{
    public abstract class Compressor
    {
        public abstract byte[] Compress(byte[] from, byte[] to);
        public abstract byte[] Decompress(byte[] from, byte[] diff);

        public bool TryCompress(byte[] from, byte[] to, out byte[] diff)
        {
            diff = Compress(from, to);

            return diff.Length < to.Length;
        }
    }
}
