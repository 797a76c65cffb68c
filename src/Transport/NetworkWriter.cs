using System;
using System.Text;
using UnityEngine;

namespace Transport
{
    /// <summary>
    /// Writes values little-endian into a buffer that grows as needed. NetworkReader reads them
    /// back in the same order. Position is both the write cursor and the end of the data that
    /// ToArray and AsArraySegment return.
    /// </summary>
    public class NetworkWriter
    {
        /// <summary>
        /// Strings and byte arrays carry a 16-bit length, so neither may exceed this many bytes.
        /// </summary>
        const int MaxLength = ushort.MaxValue;

        static readonly UTF8Encoding s_Encoding = new UTF8Encoding(false, true);

        byte[] m_Buffer = new byte[64];
        uint m_Position;

        public uint Position { get { return m_Position; } }

        public void SeekZero()
        {
            m_Position = 0;
        }

        /// <summary>
        /// Moves the cursor, for example back to a length placeholder and then forward again to
        /// the end.
        /// </summary>
        public void Seek(uint position)
        {
            Reserve(position, 0);
            m_Position = position;
        }

        /// <summary>
        /// A copy of the bytes before Position.
        /// </summary>
        public byte[] ToArray()
        {
            var result = new byte[m_Position];
            Buffer.BlockCopy(m_Buffer, 0, result, 0, (int)m_Position);
            return result;
        }

        /// <summary>
        /// The backing buffer itself, which may be longer than Position and is replaced when the
        /// writer grows.
        /// </summary>
        public byte[] AsArray()
        {
            return m_Buffer;
        }

        public ArraySegment<byte> AsArraySegment()
        {
            return new ArraySegment<byte>(m_Buffer, 0, (int)m_Position);
        }

        /// <summary>
        /// Begins a framed message at the start of the buffer: a 32-bit body size, filled in by
        /// FinishMessage, then the message type (a message may be larger than 64 KB, as a game's save).
        /// </summary>
        public void StartMessage(short msgType)
        {
            SeekZero();
            Write((uint)0);
            Write(msgType);
        }

        public void FinishMessage()
        {
            var bodySize = m_Position - 6;
            BitConverter.TryWriteBytes(new Span<byte>(m_Buffer, 0, 4), bodySize);
        }

        void Reserve(uint position, int count)
        {
            var needed = position + count;
            if (needed <= m_Buffer.Length)
                return;
            var size = m_Buffer.Length;
            while (size < needed)
                size *= 2;
            Array.Resize(ref m_Buffer, size);
        }

        void WriteLittleEndian(ulong value, int count)
        {
            Reserve(m_Position, count);
            for (int i = 0; i < count; i++)
            {
                m_Buffer[m_Position++] = (byte)value;
                value >>= 8;
            }
        }

        public void Write(byte value)
        {
            WriteLittleEndian(value, 1);
        }

        public void Write(sbyte value)
        {
            WriteLittleEndian((byte)value, 1);
        }

        public void Write(bool value)
        {
            WriteLittleEndian(value ? 1UL : 0UL, 1);
        }

        public void Write(short value)
        {
            WriteLittleEndian((ushort)value, 2);
        }

        public void Write(ushort value)
        {
            WriteLittleEndian(value, 2);
        }

        public void Write(int value)
        {
            WriteLittleEndian((uint)value, 4);
        }

        public void Write(uint value)
        {
            WriteLittleEndian(value, 4);
        }

        public void Write(long value)
        {
            WriteLittleEndian((ulong)value, 8);
        }

        public void Write(float value)
        {
            WriteLittleEndian(new UIntFloat { floatValue = value }.intValue, 4);
        }

        /// <summary>
        /// A null string is written like an empty one: a zero length with no bytes.
        /// </summary>
        public void Write(string value)
        {
            if (value == null)
            {
                Write((ushort)0);
                return;
            }
            var count = s_Encoding.GetByteCount(value);
            if (count > MaxLength)
                throw new IndexOutOfRangeException("NetworkWriter: string of " + count + " bytes is too long");
            Write((ushort)count);
            Reserve(m_Position, count);
            s_Encoding.GetBytes(value, 0, value.Length, m_Buffer, (int)m_Position);
            m_Position += (uint)count;
        }

        /// <summary>
        /// Raw bytes without a length; the reader must know the count.
        /// </summary>
        public void Write(byte[] buffer, int count)
        {
            Reserve(m_Position, count);
            Buffer.BlockCopy(buffer, 0, m_Buffer, (int)m_Position, count);
            m_Position += (uint)count;
        }

        /// <summary>
        /// A 16-bit length and the bytes. A null or empty array is written as length zero, which
        /// ReadBytesAndSize returns as null.
        /// </summary>
        public void WriteBytesFull(byte[] buffer)
        {
            if (buffer == null)
            {
                Write((ushort)0);
                return;
            }
            if (buffer.Length > MaxLength)
                throw new IndexOutOfRangeException("NetworkWriter: byte array of " + buffer.Length + " bytes is too long");
            Write((ushort)buffer.Length);
            Write(buffer, buffer.Length);
        }

        /// <summary>
        /// 0-240 take one byte, up to 2287 two, up to 67823 three, up to 2^24-1 four (tag 250),
        /// and the rest five (tag 251). The layout is that of WritePackedUInt64, so a value
        /// written by either reads back with ReadPackedUInt32 while it fits in 32 bits.
        /// </summary>
        public void WritePackedUInt32(uint value)
        {
            WritePackedUInt64(value);
        }

        /// <summary>
        /// Above the 32-bit range, tags 252-255 carry five to eight little-endian bytes.
        /// </summary>
        public void WritePackedUInt64(ulong value)
        {
            if (value <= 240)
            {
                Write((byte)value);
            }
            else if (value <= 2287)
            {
                Write((byte)((value - 240) / 256 + 241));
                Write((byte)((value - 240) % 256));
            }
            else if (value <= 67823)
            {
                Write((byte)249);
                Write((byte)((value - 2288) / 256));
                Write((byte)((value - 2288) % 256));
            }
            else
            {
                int count = 3;
                while (count < 8 && value >> (count * 8) != 0)
                    count++;
                Write((byte)(247 + count));
                WriteLittleEndian(value, count);
            }
        }

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        /// <summary>
        /// Four bytes: the index of the largest component in the top two bits, then the other
        /// three in ten bits each, scaled from [-1/sqrt(2), 1/sqrt(2)]. The largest is made
        /// positive (q and -q are the same rotation) and rebuilt on reading from unit length.
        /// Each component comes back within 0.002.
        /// </summary>
        public void WriteQuaternionCompressed(Quaternion value)
        {
            var magnitude = Mathf.Sqrt(value.x * value.x + value.y * value.y + value.z * value.z + value.w * value.w);
            var components = magnitude > 0f
                ? new[] { value.x / magnitude, value.y / magnitude, value.z / magnitude, value.w / magnitude }
                : new[] { 0f, 0f, 0f, 1f };

            int largest = 0;
            for (int i = 1; i < 4; i++)
            {
                if (Mathf.Abs(components[i]) > Mathf.Abs(components[largest]))
                    largest = i;
            }
            var sign = components[largest] < 0f ? -1f : 1f;

            uint packed = (uint)largest;
            for (int i = 0; i < 4; i++)
            {
                if (i == largest)
                    continue;
                var scaled = (sign * components[i] + QuaternionCompression.Range) / (2f * QuaternionCompression.Range);
                packed = (packed << 10) | (uint)Mathf.RoundToInt(Mathf.Clamp01(scaled) * QuaternionCompression.Steps);
            }
            Write(packed);
        }

        public void Write(Color value)
        {
            Write(value.r);
            Write(value.g);
            Write(value.b);
            Write(value.a);
        }

        /// <summary>
        /// The 64-bit form of DateTime.ToBinary, which keeps the kind (local or UTC).
        /// </summary>
        public void Write(DateTime value)
        {
            Write(value.ToBinary());
        }
    }

    /// <summary>
    /// Shared by WriteQuaternionCompressed and ReadQuaternionCompressed.
    /// </summary>
    static class QuaternionCompression
    {
        /// <summary>
        /// 1/sqrt(2): no component other than the largest of a unit quaternion can be larger.
        /// </summary>
        public const float Range = 0.70710678f;

        /// <summary>
        /// The largest ten-bit value.
        /// </summary>
        public const float Steps = 1023f;
    }
}
