/*
 * A forward-only cursor over one byte array. Every read calls Require to check that enough bytes
 * remain and then advances m_Position, so fields must be read in exactly the order and width they
 * were written. Integers are built little-endian by ReadLittleEndian, floats and the vector,
 * quaternion and color types build on ReadUInt32, and strings and byte arrays carry a two-byte
 * length prefix. SeekZero and Seek move the cursor back so data can be read again.
 */
using System;
using System.Text;
using UnityEngine;

namespace Transport
{
    /// <summary>
    /// Reads back, in the same order, what NetworkWriter wrote. Reading past the end of the
    /// buffer throws IndexOutOfRangeException, which the servers treat as a malformed packet.
    /// </summary>
    public class NetworkReader
    {
        /// <summary>
        /// Encoding with no byte-order mark that throws on invalid byte sequences, so ReadString
        /// fails on malformed UTF-8 instead of substituting characters.
        /// </summary>
        static readonly UTF8Encoding s_Encoding = new UTF8Encoding(false, true);

        readonly byte[] m_Buffer;
        uint m_Position;

        public NetworkReader(byte[] buffer)
        {
            // Keeps the caller's array itself, so later changes to it show up in later reads.
            m_Buffer = buffer;
        }

        public uint Position { get { return m_Position; } }

        /// <summary>
        /// The length of the whole buffer given to the constructor.
        /// </summary>
        public uint Length { get { return (uint)m_Buffer.Length; } }

        public void SeekZero()
        {
            m_Position = 0;
        }

        /// <summary>
        /// Seeking to exactly Length is allowed and leaves nothing to read.
        /// </summary>
        public void Seek(uint position)
        {
            if (position > Length)
                throw new IndexOutOfRangeException("NetworkReader: seek to " + position + " past the end " + Length);
            m_Position = position;
        }

        void Require(int count)
        {
            // In C#, uint plus int is computed as long, so a large position cannot wrap around and
            // slip past this check.
            if (m_Position + count > m_Buffer.Length)
                throw new IndexOutOfRangeException("NetworkReader: reading " + count + " bytes at " + m_Position + " passes the end " + m_Buffer.Length);
        }

        /// <summary>
        /// Byte i goes into bits 8i and up, so bytes 0x34 then 0x12 give 0x1234. The position moves
        /// only after Require passes, so a failed read consumes nothing.
        /// </summary>
        ulong ReadLittleEndian(int count)
        {
            Require(count);
            ulong value = 0;
            for (int i = 0; i < count; i++)
                value |= (ulong)m_Buffer[m_Position++] << (8 * i);
            return value;
        }

        public byte ReadByte()
        {
            return (byte)ReadLittleEndian(1);
        }

        public sbyte ReadSByte()
        {
            return (sbyte)ReadLittleEndian(1);
        }

        public bool ReadBoolean()
        {
            return ReadLittleEndian(1) != 0;
        }

        /// <summary>
        /// Narrowing keeps the low bits, so in the default unchecked context the bytes FF FF read
        /// as -1.
        /// </summary>
        public short ReadInt16()
        {
            return (short)ReadLittleEndian(2);
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadLittleEndian(2);
        }

        public int ReadInt32()
        {
            return (int)ReadLittleEndian(4);
        }

        public uint ReadUInt32()
        {
            return (uint)ReadLittleEndian(4);
        }

        public long ReadInt64()
        {
            return (long)ReadLittleEndian(8);
        }

        public float ReadSingle()
        {
            return new UIntFloat { intValue = ReadUInt32() }.floatValue;
        }

        /// <summary>
        /// A null string was written as an empty one and reads back as "".
        /// </summary>
        public string ReadString()
        {
            // The prefix counts UTF-8 bytes, not characters, and limits a string to 65535 bytes.
            int count = ReadUInt16();
            if (count == 0)
                return "";
            Require(count);
            var value = s_Encoding.GetString(m_Buffer, (int)m_Position, count);
            m_Position += (uint)count;
            return value;
        }

        public byte[] ReadBytes(int count)
        {
            if (count < 0)
                throw new IndexOutOfRangeException("NetworkReader: negative byte count " + count);
            Require(count);
            var result = new byte[count];
            Buffer.BlockCopy(m_Buffer, (int)m_Position, result, 0, count);
            m_Position += (uint)count;
            return result;
        }

        /// <summary>
        /// Reads what WriteBytesFull wrote; a zero length gives null.
        /// </summary>
        public byte[] ReadBytesAndSize()
        {
            // An empty array and null both come back as null.
            int count = ReadUInt16();
            return count == 0 ? null : ReadBytes(count);
        }

        /// <summary>
        /// Reads the layout of NetworkWriter.WritePackedUInt32. A tag of 252 or more holds a
        /// value wider than 32 bits and throws.
        /// </summary>
        public uint ReadPackedUInt32()
        {
            byte tag = ReadByte();
            // Tags up to 240 are the value itself. Tags 241–248 add one byte: tag 241 then 10
            // gives 240 + 0 + 10 = 250, and tag 248 then 255 gives 2287, just below the 2288 that
            // tag 249 with two zero bytes yields.
            if (tag <= 240)
                return tag;
            if (tag <= 248)
                return (uint)(240 + 256 * (tag - 241) + ReadByte());
            if (tag == 249)
                return (uint)(2288 + 256 * ReadByte() + ReadByte());
            if (tag == 250)
                return (uint)ReadLittleEndian(3);
            if (tag == 251)
                return ReadUInt32();
            throw new IndexOutOfRangeException("NetworkReader: packed value with tag " + tag + " does not fit in 32 bits");
        }

        public Vector3 ReadVector3()
        {
            return new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        }

        public Quaternion ReadQuaternion()
        {
            return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        /// <summary>
        /// Reads the four bytes of NetworkWriter.WriteQuaternionCompressed.
        /// </summary>
        public Quaternion ReadQuaternionCompressed()
        {
            uint packed = ReadUInt32();
            // The top two bits name the dropped component. The other three come from 10-bit
            // fields, with the lowest field going to the highest remaining index, and each is
            // scaled back into ±QuaternionCompression.Range.
            int largest = (int)(packed >> 30);
            var components = new float[4];
            float sumOfSquares = 0f;
            for (int i = 3; i >= 0; i--)
            {
                if (i == largest)
                    continue;
                var scaled = (packed & 1023) / QuaternionCompression.Steps;
                components[i] = scaled * 2f * QuaternionCompression.Range - QuaternionCompression.Range;
                sumOfSquares += components[i] * components[i];
                packed >>= 10;
            }
            // The dropped component is rebuilt as sqrt(1 − sum of the other squares) and is never
            // negative; Max keeps rounding error from giving a negative number to the square root.
            components[largest] = Mathf.Sqrt(Mathf.Max(0f, 1f - sumOfSquares));
            return new Quaternion(components[0], components[1], components[2], components[3]);
        }

        public Color ReadColor()
        {
            return new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        }

        public DateTime ReadDateTime()
        {
            return DateTime.FromBinary(ReadInt64());
        }
    }
}
