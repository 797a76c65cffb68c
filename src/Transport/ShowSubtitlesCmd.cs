/*
 * Command message carrying a speaker name, a subtitle text and a display time, written after the
 * base fields as two strings and a float.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ShowSubtitlesCmd : CmdMsgBase
    {
        public string Name;
        public string Text;
        /// <summary>
        /// Defaults to 5 on a new instance; Deserialize replaces it with the sent value.
        /// </summary>
        public float Time = 5f;

        public override CustomMsgType MsgType => CustomMsgType.ShowSubtitlesCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Name);
            writer.Write(Text);
            writer.Write(Time);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            var rName = reader.ReadString();
            Name = (rName == null || rName == "") ? null : rName; // empty = null
            Text = reader.ReadString();
            Time = reader.ReadSingle();
        }
    }
}
