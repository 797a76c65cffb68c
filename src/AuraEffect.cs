/*
 * Holds an aura's effect id, range (0 to 100 in the inspector) and target, and writes and reads
 * them in the same order: string, float, byte.
 */
using System;
[Serializable]
public class AuraEffect
{
    public string id;
    [UnityEngine.Range(0, 100)]
    public float range;
    public AuraTarget target;

    public void Serialize(Transport.NetworkWriter writer)
    {
        writer.Write(id);
        writer.Write(range);
        writer.Write((byte)target);
    }
    public void Deserialize(Transport.NetworkReader reader)
    {
        id = reader.ReadString();
        range = reader.ReadSingle();
        target = (AuraTarget)reader.ReadByte();
    }
}
