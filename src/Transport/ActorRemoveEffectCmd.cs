/*
 * Command message carrying one effect id after the base fields; Deserialize reads it back in the
 * same order, and a null id arrives as an empty string.
 */
namespace Transport;

/// <summary>
/// Asks the actor to finish an effect.
/// </summary>
public class ActorRemoveEffectCmd : CmdMsgBase
{
    public string EffectId;

    public override CustomMsgType MsgType => CustomMsgType.ActorRemoveEffectCmd;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);

        writer.Write(EffectId);
    }

    public override void Deserialize(NetworkReader reader)
    {
        base.Deserialize(reader);

        EffectId = reader.ReadString();
    }
}
