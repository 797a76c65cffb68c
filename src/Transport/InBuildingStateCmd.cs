/*
 * Command message carrying an enter position, a building position and a flag for whether entry is
 * allowed, written after the base fields as two Vector3s and a bool.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class InBuildingStateCmd : CmdMsgBase
    {
        public UnityEngine.Vector3 EnterPosition;
        public UnityEngine.Vector3 BuildingPosition;
        public bool CanEnter;

        public override CustomMsgType MsgType => CustomMsgType.InBuildingStateCmd;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(EnterPosition);
            writer.Write(BuildingPosition);
            writer.Write(CanEnter);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            EnterPosition = reader.ReadVector3();
            BuildingPosition = reader.ReadVector3();
            // Reads follow the write order exactly: enter position, building position, then the
            // flag.
            CanEnter = reader.ReadBoolean();
        }
    }
}
