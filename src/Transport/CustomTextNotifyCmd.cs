/*
 * Command message carrying a notification text and its notification type, written after the base
 * fields with the string first and the type as one byte.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    public class CustomTextNotifyCmd : CmdMsgBase
    {
        public string Text;
        public global::BrandNewUI.CustomTextNotificationType Type;

        public override CustomMsgType MsgType => CustomMsgType.CustomTextNotifyCmd;

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Text = reader.ReadString();
            Type = (global::BrandNewUI.CustomTextNotificationType)reader.ReadByte();
        }
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Text);
            // The type is narrowed to a byte, so only enum values 0 to 255 come back intact.
            writer.Write((byte)Type);
        }
    }
}
