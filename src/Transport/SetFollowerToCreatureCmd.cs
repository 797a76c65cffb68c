/*
 * Command message carrying one follower UID, FolloweUID, as a packed uint after the base fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class SetFollowerToCreatureCmd : CmdMsgBase
    {
        public KeyValueStorage.UID FolloweUID;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.WritePackedUInt32((uint)FolloweUID);
        }


        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            FolloweUID = (KeyValueStorage.UID)reader.ReadPackedUInt32();
        }

        /// <summary>
        /// Its type id is SetFollowerToCreatureCmdMsg, distinct from the target-setting command,
        /// which has the same payload shape.
        /// </summary>
        public override CustomMsgType MsgType => CustomMsgType.SetFollowerToCreatureCmdMsg;
    }
}
