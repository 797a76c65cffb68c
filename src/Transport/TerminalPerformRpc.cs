/*
 * Perform RPC that appends a TerminalState as one byte after the fields of
 * UsablePerformRpcAbstract.
 */
namespace Transport;

public class TerminalPerformRpc : UsablePerformRpcAbstract
{
    public TerminalState State;

    public override CustomMsgType MsgType => CustomMsgType.TerminalPerformRpc;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write((byte)State);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        // The byte is cast back to TerminalState without a range check.
        State = (TerminalState)reader.ReadByte();
    }
}
