/*
 * RPC carrying a Message string and then a LifeTime float, both placed after the Receiver id that
 * RpcMsgBase writes first.
 */
namespace Transport;

public class NewTerminalShowPopupRpc : RpcMsgBase
{
    public override CustomMsgType MsgType => CustomMsgType.NewTerminalShowPopupRpc;

    public string Message;

    public float LifeTime;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(Message);
        writer.Write(LifeTime);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);
        Message = reader.ReadString();
        // Read as a four-byte float to match the Write of LifeTime.
        LifeTime = reader.ReadSingle();
    }
}
