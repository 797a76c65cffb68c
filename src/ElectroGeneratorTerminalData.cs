/*
 * Holds the synced state of the generator terminal: the base terminal fields followed by
 * ActivateTime, written and read in the same order.
 */
using NetObjects;
using Transport;
using UnityEngine;

public sealed class ElectroGeneratorTerminalData : TerminalData
{
    /// <summary>
    /// -1 means not armed; the terminal only counts toward Broken once this is positive.
    /// </summary>
    public float ActivateTime = -1f;

    public override NetDataType DataType => NetDataType.ElectroGeneratorTerminal;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(ActivateTime);
    }

    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        ActivateTime = reader.ReadSingle();
    }
}
