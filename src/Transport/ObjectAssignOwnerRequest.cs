/*
 * Assigns an object to a client, with a Temporary flag. The wire order is the owner byte, then the
 * packed object UID, then the flag.
 */
using UnityEngine.Networking;

namespace Transport
{
    class ObjectAssignOwnerRequest : CustomMsgBase
    {
        public override CustomMsgType MsgType { get { return CustomMsgType.ObjectAssignOwnerRequest; }

        }

        public ClientId Owner;
        public KeyValueStorage.UID Object;
        public bool Temporary;

        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Owner.Value);
            writer.WritePackedUInt32((uint)Object);
            writer.Write(Temporary);
        }

        public override void Deserialize(NetworkReader reader)
        {
            base.Deserialize(reader);
            // The owner is read as one byte and the UID with the packed decoder, matching
            // Serialize. Changing either side alone misaligns every later field.
            Owner = new ClientId(reader.ReadByte());
            Object = (KeyValueStorage.UID)reader.ReadPackedUInt32();
            Temporary = reader.ReadBoolean();
        }
    }
}
