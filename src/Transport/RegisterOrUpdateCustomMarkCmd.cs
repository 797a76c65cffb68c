/*
 * Command message with a register-or-update flag, a player character and map object data, written
 * after the base fields as a bool, a byte and the data's own serialized form.
 */
using UnityEngine.Networking;

namespace Transport
{
    public class RegisterOrUpdateCustomMarkCmd : CmdMsgBase
    {
        public bool IsRegister;
        public PlayerCharacter Character;
        public MapObjectData MapObjectData;

        public override CustomMsgType MsgType => CustomMsgType.RegisterOrUpdateCustomMarkCmdMsg;

        public override void Serialize(NetworkWriter w)
        {
            base.Serialize(w);
            w.Write(IsRegister);
            w.Write((byte)Character);
            MapObjectData.Serialize(w);
        }

        public override void Deserialize(NetworkReader r)
        {
            base.Deserialize(r);
            IsRegister = r.ReadBoolean();
            Character = (PlayerCharacter)r.ReadByte();
            // MapObjectData is rebuilt by its static Deserialize, the counterpart of the instance
            // Serialize used above.
            MapObjectData = global::MapObjectData.Deserialize(r);
        }
    }
}
