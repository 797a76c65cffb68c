using System;

/// <summary>
/// A creature that may spawn, with its weight among the zone's creatures.
/// </summary>
[Serializable]
public class CreatureData
{
    public string id;
    public int chance;
}
