/*
 * Encodes a target byte array as a diff against a source: the lengths of their common prefix and
 * common suffix, plus the target's differing middle bytes. Compress picks the narrowest field
 * width that fits both arrays and writes a tag byte naming it. Decompress reads the tag, checks
 * the lengths against the source and the diff, and rebuilds the target.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    public class SyntaxPrefixCompressor : Compressor
    {
        /// <summary>
        /// A single writer is shared by all instances and reset with SeekZero at the start of each
        /// Compress, so earlier output is overwritten.
        /// </summary>
        private static NetworkWriter s_Writer = new NetworkWriter();

        private enum SizeType : byte
        {
            Byte,
            Ushort,
            Uint
        }

        public override byte[] Compress(byte[] from, byte[] to)
        {
            s_Writer.SeekZero();

            var writer = s_Writer;

            // Lengths up to 254 use one-byte fields, lengths under 65535 use two-byte fields, and
            // anything longer uses four-byte fields; the header is the tag plus three fields of
            // that width.
            if (from.Length < byte.MaxValue && to.Length < byte.MaxValue)
            {
                writer.Write((byte) SizeType.Byte);

                byte sameLeft = 0;
                while (sameLeft < from.Length && sameLeft < to.Length && from[sameLeft] == to[sameLeft])
                    sameLeft++;

                byte sameRight = 0;
                // The suffix scan stops before it reaches the prefix in either array, so the two
                // never overlap; from [7] and to [7,7] give prefix 1, suffix 0 and one middle
                // byte.
                while (sameRight < from.Length - sameLeft && sameRight < to.Length - sameLeft &&
                       from[from.Length - sameRight - 1] == to[to.Length - sameRight - 1])
                    sameRight++;

                // From [1,2,3,4,5] to [1,2,9,9,4,5] gives prefix 2, suffix 2 and middle 2, encoded
                // as 0,2,2,2,9,9; six bytes is not shorter than the target, so TryCompress returns
                // false.
                byte inBetweenLen = (byte) (to.Length - sameLeft - sameRight);
                writer.Write(sameLeft);
                writer.Write(sameRight);
                writer.Write(inBetweenLen);

                for (byte i = sameLeft; i < to.Length - sameRight; i++)
                    writer.Write(to[i]);
            }
            else if (from.Length < ushort.MaxValue && to.Length < ushort.MaxValue)
            {
                writer.Write((byte) SizeType.Ushort);

                ushort sameLeft = 0;
                while (sameLeft < from.Length && sameLeft < to.Length && from[sameLeft] == to[sameLeft])
                    sameLeft++;

                ushort sameRight = 0;
                while (sameRight < from.Length - sameLeft && sameRight < to.Length - sameLeft &&
                       from[from.Length - sameRight - 1] == to[to.Length - sameRight - 1])
                    sameRight++;

                ushort inBetweenLen = (ushort) (to.Length - sameLeft - sameRight);
                writer.Write(sameLeft);
                writer.Write(sameRight);
                writer.Write(inBetweenLen);

                for (ushort i = sameLeft; i < to.Length - sameRight; i++)
                    writer.Write(to[i]);
            }
            else
            {
                writer.Write((byte) SizeType.Uint);

                uint sameLeft = 0;
                while (sameLeft < from.Length && sameLeft < to.Length && from[sameLeft] == to[sameLeft])
                    sameLeft++;

                uint sameRight = 0;
                while (sameRight < from.Length - sameLeft && sameRight < to.Length - sameLeft &&
                       from[from.Length - sameRight - 1] == to[to.Length - sameRight - 1])
                    sameRight++;

                uint inBetweenLen = (uint) (to.Length - sameLeft - sameRight);
                writer.Write(sameLeft);
                writer.Write(sameRight);
                writer.Write(inBetweenLen);

                for (uint i = sameLeft; i < to.Length - sameRight; i++)
                    writer.Write(to[i]);
            }

            return writer.ToArray();
        }

        public override byte[] Decompress(byte[] from, byte[] diff)
        {
            var reader = new NetworkReader(diff);

            var sizeType = (SizeType) reader.ReadByte();

            uint sameLeft;
            uint sameRight;
            uint inBetweenLen;

            switch (sizeType)
            {
                case SizeType.Byte:
                    sameLeft = reader.ReadByte();
                    sameRight = reader.ReadByte();
                    inBetweenLen = reader.ReadByte();
                    break;
                case SizeType.Ushort:
                    sameLeft = reader.ReadUInt16();
                    sameRight = reader.ReadUInt16();
                    inBetweenLen = reader.ReadUInt16();
                    break;
                case SizeType.Uint:
                    sameLeft = reader.ReadUInt32();
                    sameRight = reader.ReadUInt32();
                    inBetweenLen = reader.ReadUInt32();
                    break;
                default:
                    throw new InvalidOperationException("Unknown size type: " + sizeType);
            }

            // Prefix and suffix both come from the source, so together they must fit in it; adding
            // them as ulong avoids uint overflow.
            if ((ulong) sameLeft + sameRight > (ulong) from.Length)
                throw new InvalidOperationException("Diff prefix and suffix exceed source length");

            // Only the middle bytes follow the header, so their count must not exceed the unread
            // part of the diff.
            if (inBetweenLen > (ulong) diff.Length - reader.Position)
                throw new InvalidOperationException("Diff body length exceeds available data");

            byte[] to = new byte[sameLeft + sameRight + inBetweenLen];

            Array.Copy(from, to, sameLeft);
            // The suffix is copied from the end of the source to the end of the result, and the
            // loop then fills the gap from the diff.
            Array.Copy(from, from.Length - sameRight, to, to.Length - sameRight, sameRight);
            for (var i = sameLeft; i < to.Length - sameRight; i++)
                to[i] = reader.ReadByte();

            return to;
        }
    }
}
