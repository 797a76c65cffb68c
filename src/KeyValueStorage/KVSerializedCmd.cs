/*
 * Keeps one command as its message type and serialized bytes, together with the realtime at which
 * it was stored. It writes and reads the type and bytes in binary or network form. The store time
 * is not serialized.
 */
using System.IO;
using Transport;
using UnityEngine;

namespace KeyValueStorage
{
    public class KVSerializedCmd
    {
        public readonly CustomMsgType MsgType;
        public readonly byte[] Cmd;
        public readonly float StoreTime;

        private const float ResendTime = 1f;

        private KVSerializedCmd(CustomMsgType msgType, byte[] cmd, float storeTime)
        {
            MsgType = msgType;
            Cmd = cmd;
            StoreTime = storeTime;
        }

        public void Serialize(BinaryWriter w)
        {
            w.Write((short)MsgType);
            w.Write(Cmd.Length);
            w.Write(Cmd);
        }

        public static KVSerializedCmd Deserialize(BinaryReader r)
        {
            var type = r.ReadInt16();
            var size = r.ReadInt32();
            var cmd = r.ReadBytes(size);

            // Loaded commands get float.MinValue as their store time, so CanTryResend is true at
            // once.
            return new KVSerializedCmd((CustomMsgType)type, cmd, float.MinValue);
        }

        public void Serialize(NetworkWriter w)
        {
            w.Write((short)MsgType);
            w.WriteBytesFull(Cmd);
        }

        public static KVSerializedCmd Deserialize(NetworkReader r)
        {
            var type = r.ReadInt16();
            var cmd = r.ReadBytesAndSize();

            return new KVSerializedCmd((CustomMsgType)type, cmd, float.MinValue);
        }

        /// <summary>
        /// Stamps the current realtime, so the first resend becomes allowed after ResendTime has
        /// passed.
        /// </summary>
        public static KVSerializedCmd Create(CustomMsgType msgType, MessageBase cmd)
        {
            NetworkWriter writer = new NetworkWriter();
            cmd.Serialize(writer);
            return new KVSerializedCmd(msgType, writer.ToArray(), Time.realtimeSinceStartup);
        }

        /// <summary>
        /// True once at least ResendTime has passed since StoreTime. For example, a command stored
        /// at 10.0 turns true at 11.0.
        /// </summary>
        public bool CanTryResend
        {
            get { return Time.realtimeSinceStartup - StoreTime >= ResendTime; }
        }
    }
}
