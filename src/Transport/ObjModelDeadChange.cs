/*
 * RPC message carrying one dead flag as a bool after the base fields.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class ObjModelDeadChange : RpcMsgBase
    {
        public bool Dead;

        /// <summary>
        /// The type id used is ObjModelDieRpc rather than one named after this class.
        /// </summary>
        public override CustomMsgType MsgType => CustomMsgType.ObjModelDieRpc;
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Dead);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Dead = reader.ReadBoolean();
        }
    }
}
