/*
 * Carries a host's disconnect notice: the host's client id, a table of days survived per client,
 * and a progress value, written and read in that fixed order.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Transport
{
    class HostWishToDisconnectMsg : CustomMsgBase
    {
        public ClientId HostClientID;
        public Dictionary<ClientId, int> DaysSurvived;
        public float Progress;
        public override CustomMsgType MsgType { get { return CustomMsgType.HostWishToDisconnect; } }

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(HostClientID.Value);
            // Keys go out as the client id value and values as 32-bit ints, through the shared
            // NetData dictionary helper.
            NetObjects.NetData.SerializeDictionary<ClientId, int>(writer, DaysSurvived, (w, c) => w.Write(c.Value), (w, d) => w.Write(d));
            writer.Write(Progress);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // Client ids are read back as one byte each, so the writes in Serialize must stay in
            // step with these reads.
            HostClientID = new ClientId(reader.ReadByte());
            DaysSurvived = NetObjects.NetData.DeserializeDictionary<ClientId,int>(reader, (r) => new ClientId(r.ReadByte()), (r) => r.ReadInt32());
            Progress = reader.ReadSingle();
        }
    }
}
