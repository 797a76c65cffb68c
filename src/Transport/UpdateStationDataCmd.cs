/*
 * Command carrying a transit station id, an active flag and the station terminal position after
 * the CmdMsgBase fields.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Transport
{
    public class UpdateStationDataCmd : CmdMsgBase
    {
        public TransitStation Station;
        public bool IsActive;
        public Vector3 StationTerminalPosition;

        public override CustomMsgType MsgType { get { return CustomMsgType.UpdateStationDataCmd; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            // The station enum is narrowed to one byte, then comes the bool, then the Vector3 as
            // three floats. Deserialize reads them in that order.
            writer.Write((byte)Station);
            writer.Write(IsActive);
            writer.Write(StationTerminalPosition);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            Station = (TransitStation)reader.ReadByte();
            IsActive = reader.ReadBoolean();
            StationTerminalPosition = reader.ReadVector3();
        }
    }
}
