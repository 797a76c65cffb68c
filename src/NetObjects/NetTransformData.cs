/*
 * Holds a transform snapshot (position, rotation, velocity and kinematic flag) and provides static
 * helpers that write and read positions, rotations, lag and time on the network stream. Positions
 * go either as three full floats or quantized into a fixed world box: 16 bits per horizontal axis
 * over 0..2000 and 8 bits for height over -300..125. Rotations can be quantized to one byte per
 * Euler axis, and only the axes chosen by the sync mode are written. Each reader must be called
 * with the same mode and compression flag as its writer, because the stream does not record them.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace NetObjects
{
    /// <summary>
    /// Structure for simulationg and syncing transform state.
    /// </summary>
    public class NetTransformData : NetData
    {
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
        public float SendTime;
        public bool Kinematic = true;
        public Vector3 Velocity = Vector3.zero;

        #region Serialize

        /// <summary>
        /// Bounds of the quantization box; positions outside it are clamped with a warning before
        /// encoding.
        /// </summary>
        private const float HMin = 0, HMax = 2000;
        private const float VMin = -300, VMax = 125;

        /// <summary>
        /// AngleStepsCount also scales the lag byte in WriteUpdateLag.
        /// </summary>
        private const int MinAngle = 0, MaxAngle = 360, AngleStepsCount = 255;

        public override NetDataType DataType { get { return NetDataType.NetTranfsorm; } }

        /// <summary>
        /// Writes the position at full precision, then three rotation bytes, then the velocity and
        /// the kinematic flag; SendTime is not part of this payload. Deserialize must read in
        /// exactly this order.
        /// </summary>
        public override void Serialize(Transport.NetworkWriter writer)
        {
            SerializePosition(writer, Position, false);
            SerializeRotation3D(writer, Rotation, NetworkTransform.AxisSyncMode.AxisXYZ);
            writer.Write(Velocity);
            writer.Write(Kinematic);
        }

        public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            Position = DeserializePosition(reader, false);
            // Compression is passed as true here to match the default that SerializeRotation3D
            // uses above.
            Rotation = DeserializeRotation3D(reader, NetworkTransform.AxisSyncMode.AxisXYZ, true);
            Velocity = reader.ReadVector3();
            Kinematic = reader.ReadBoolean();
        }

        /// <summary>
        /// Maps a lag in 0..1 onto one byte in 0..255, so 0.2 becomes 51; a value outside that
        /// range is sent as 0 rather than clamped.
        /// </summary>
        public static void WriteUpdateLag(Transport.NetworkWriter writer, float lag)
        {
            float normalisedLag = lag * AngleStepsCount;
            if (normalisedLag > AngleStepsCount || normalisedLag < 0)
                normalisedLag = 0;
            byte byteLag = Convert.ToByte(normalisedLag);
            writer.Write(byteLag);
        }

        public static float ReadUpdateLag(Transport.NetworkReader reader)
        {
            // Inverse of WriteUpdateLag: 51 reads back as 0.2.
            return ((float) Convert.ToDouble(reader.ReadByte())) / 255;
        }

        #region Position

        /// <summary>
        /// Note that xz and y are compressed in different ways because xz grid is rhomb while y is a segment.
        /// </summary>
        public static void SerializePosition(Transport.NetworkWriter writer, Vector3 value, bool compress = true)
        {
            // Compressed output takes 5 bytes (two 16-bit values and one 8-bit value) instead of
            // 12 for the raw vector.
            if (compress)
            {
                WriteCoord(writer, value.x, HMin, HMax, Axis.x);
                WriteCoord(writer, value.y, VMin, VMax, Axis.y);
                WriteCoord(writer, value.z, HMin, HMax, Axis.z);
            }
            else
            {
                writer.Write(value);
            }

        }

        enum Axis
        {
            x,
            y,
            z
        }

        private static void WriteCoord(Transport.NetworkWriter writer, float value, float min, float max, Axis axis)
        {
            // Out-of-range values are clamped to the nearer bound, so the receiver gets the edge
            // of the box rather than the real position.
            if (value > max)
            {
                Debug.LogWarning(axis + " is value " + value + " is higher than max " + max);
                value = max;
            }
            if (value < min)
            {
                Debug.LogWarning(axis + " is value " + value + " is lower than min " + min);
                value = min;
            }

            switch (axis)
            {
                case Axis.x:
                case Axis.z:
                    // Horizontal example: x = 500 gives 0.25 * 65535 = 16383.75, rounded to 16384,
                    // which reads back as about 500.008.
                    int xz = Mathf.RoundToInt(((value - min) / (max - min)) * ushort.MaxValue);
                    writer.Write(Convert.ToUInt16(xz));
                    break;
                case Axis.y:
                    // Height example: y = 0 gives 300 / 425 * 255 = 180, which reads back as
                    // exactly 0; one height step is about 1.67 units.
                    int y = Mathf.RoundToInt(((value - min) / (max - min)) * byte.MaxValue);
                    writer.Write(Convert.ToByte(y));
                    break;
                default:
                    Debug.LogError("Wrong Position axis:" + axis);
                    break;
            }
        }

        /// <summary>
        /// Zero doubles as "not yet computed", so the value is built on the first call and reused
        /// afterwards.
        /// </summary>
        private static float m_PosErrorSqrMagnitude = 0;
        public static float PosErrorSqrMagnitude()
        {
            if (m_PosErrorSqrMagnitude == 0)
            {
                // Uses one quantization step per axis, about 0.0305 for x and z and about 1.667
                // for y. That gives a squared magnitude near 2.78, almost all of it from the
                // height axis.
                var error = new Vector3(CoordError(Axis.x), CoordError(Axis.y), CoordError(Axis.z));
                m_PosErrorSqrMagnitude = error.sqrMagnitude;
            }
            return m_PosErrorSqrMagnitude;
        }

        private static float CoordError(Axis axis)
        {
            switch (axis)
            {
                case Axis.x:
                case Axis.z:
                    return (HMax - HMin) / ushort.MaxValue;
                case Axis.y:
                    return (VMax - VMin) / byte.MaxValue;
                default:
                    Debug.LogError("Unknown axis " + axis);
                    return 0;
            }
        }

        /// <summary>
        /// Round-trips a position through the compressed encoding and returns the value a receiver
        /// would reconstruct.
        /// </summary>
        public static Vector3 SimulatePositionSerialization(Vector3 position)
        {
            var writer = new Transport.NetworkWriter();
            SerializePosition(writer, position, true);
            return DeserializePosition(new Transport.NetworkReader(writer.ToArray()));
        }

        public static Vector3 DeserializePosition(Transport.NetworkReader reader, bool compressed = true)
        {
            if (!compressed)
                return reader.ReadVector3();

            return new Vector3(
                ReadPositionCoordinate(reader, HMin, HMax, Axis.x),
                ReadPositionCoordinate(reader, VMin, VMax, Axis.y),
                ReadPositionCoordinate(reader, HMin, HMax, Axis.z));
        }

        /// <summary>
        /// Reverse of WriteCoord: the stored integer is scaled back over the same range and offset
        /// by min, so the result is always a point on the quantization grid.
        /// </summary>
        private static float ReadPositionCoordinate(Transport.NetworkReader reader, float min, float max, Axis axis)
        {
            switch (axis)
            {
                case Axis.x:
                case Axis.z:
                    return (reader.ReadUInt16()) * (max - min) / ushort.MaxValue + min;
                case Axis.y:
                    return (reader.ReadByte()) * (max - min) / byte.MaxValue + min;
                default:
                    Debug.LogError("Wrong Position axis:" + axis);
                    return 0;
            }
        }

        #endregion

        #region Time

        public static void SerializeTime(Transport.NetworkWriter w, float time)
        {
            w.Write(time);
        }
        public static float DeserializeTime(Transport.NetworkReader r)
        {
            return r.ReadSingle();
        }

        #endregion

        #region Rotation

        /// <summary>
        /// Note that xz are compressed in different ways because xz grid is rhomb while y is a segment.
        /// </summary>
        public static void SerializeRotation3D(Transport.NetworkWriter writer, Quaternion rot, NetworkTransform.AxisSyncMode mode, bool compress = true)
        {
            // Unity returns Euler angles in degrees, which is what WriteAngle expects.
            Vector3 angles = rot.eulerAngles;
            switch (mode)
            {
                // None and unknown modes write nothing, and the reader turns them into the
                // identity rotation.
                case NetworkTransform.AxisSyncMode.None:
                default:
                    return;
                case NetworkTransform.AxisSyncMode.AxisX:
                    WriteAngle(writer, angles.x, compress);
                    return;
                case NetworkTransform.AxisSyncMode.AxisY:
                    WriteAngle(writer, angles.y, compress);
                    return;
                case NetworkTransform.AxisSyncMode.AxisZ:
                    WriteAngle(writer, angles.z, compress);
                    return;
                case NetworkTransform.AxisSyncMode.AxisXY:
                    WriteAngle(writer, angles.x, compress);
                    WriteAngle(writer, angles.y, compress);
                    return;
                case NetworkTransform.AxisSyncMode.AxisXZ:
                    WriteAngle(writer, angles.x, compress);
                    WriteAngle(writer, angles.z, compress);
                    return;
                case NetworkTransform.AxisSyncMode.AxisYZ:
                    WriteAngle(writer, angles.y, compress);
                    WriteAngle(writer, angles.z, compress);
                    return;
                case NetworkTransform.AxisSyncMode.AxisXYZ:
                    WriteAngle(writer, angles.x, compress);
                    WriteAngle(writer, angles.y, compress);
                    WriteAngle(writer, angles.z, compress);
                    break;
            }
        }

        private static void WriteAngle(Transport.NetworkWriter writer, float angle, bool compress)
        {
            if (compress)
            {
                // Wraps the angle into 0..360 first. The compressed byte is ceil(angle / 360 *
                // 255), so 180 becomes ceil(127.5) = 128.
                while (angle > MaxAngle)
                    angle-=MaxAngle;
                while (angle < MinAngle)
                    angle+=MaxAngle;
                byte angleByte = (byte) Math.Ceiling(((angle - MinAngle) / (MaxAngle - MinAngle)) * byte.MaxValue);
                writer.Write(angleByte);
            }
            else
            {
                // Uncompressed angles are written as a 4-byte float.
                writer.Write(angle);
            }
        }

        /// <summary>
        /// Only the velocity is written; ReadForce reads it back.
        /// </summary>
        public static void WriterVelocity(Transport.NetworkWriter writer, Rigidbody rigidbody)
        {
            writer.Write(rigidbody.velocity);
        }

        public static Vector3 ReadForce(Transport.NetworkReader reader, Rigidbody rigidbody)
        {
            var vel = reader.ReadVector3();
            // Converts the received velocity into the force that would reach it from rest within
            // one physics step: mass 2, velocity (1,0,0) and a step of 0.02 give (100,0,0).
            return rigidbody.mass * vel / Time.fixedDeltaTime;
        }

        public static Quaternion DeserializeRotation3D(Transport.NetworkReader reader, NetworkTransform.AxisSyncMode mode, bool compress)
        {
            // Axes not included in the mode stay at zero.
            Vector3 angles = Vector3.zero;
            switch (mode)
            {
                case NetworkTransform.AxisSyncMode.AxisX:
                    angles.Set(ReadAngle(reader, compress), 0, 0);
                    break;
                case NetworkTransform.AxisSyncMode.AxisY:
                    angles.Set(0, ReadAngle(reader, compress), 0);
                    break;
                case NetworkTransform.AxisSyncMode.AxisZ:
                    angles.Set(0, 0, ReadAngle(reader, compress));
                    break;
                case NetworkTransform.AxisSyncMode.AxisXY:
                    // C# evaluates arguments left to right, so the angles are read in the same x,
                    // y, z order in which they were written.
                    angles.Set(ReadAngle(reader, compress), ReadAngle(reader, compress), 0);
                    break;
                case NetworkTransform.AxisSyncMode.AxisXZ:
                    angles.Set(ReadAngle(reader, compress), 0, ReadAngle(reader, compress));
                    break;
                case NetworkTransform.AxisSyncMode.AxisYZ:
                    angles.Set(0, ReadAngle(reader, compress), ReadAngle(reader, compress));
                    break;
                case NetworkTransform.AxisSyncMode.AxisXYZ:
                    angles.Set(ReadAngle(reader, compress), ReadAngle(reader, compress), ReadAngle(reader, compress));
                    break;
                default:
                case NetworkTransform.AxisSyncMode.None:
                    break;
            }
            return Quaternion.Euler(angles);
        }

        private static float ReadAngle(Transport.NetworkReader reader, bool compress)
        {
            if (compress)
            {
                byte angleByte = reader.ReadByte();
                // Each set bit adds a halving share of 360, starting at 180 for the top bit, so
                // the result equals byte * 360 / 256; byte 128 gives 180, and byte 255 gives about
                // 358.6.
                float divider = (float)MaxAngle / 2;
                float result = 0;
                for (int i = 7; i >= 0; i--)
                {
                    if ((angleByte & 1 << i) != 0)
                    {
                        result += divider;
                    }
                    divider /= 2;
                }
                return result;
            }
            return reader.ReadSingle();
        }

        
        #endregion

        #endregion
    }
}
