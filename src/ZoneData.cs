using System;

/// <summary>
/// Spawns of one zone: a tile of the zone gets min to max creatures (inclusive) drawn from
/// creatures; snow piles draw from creaturesFromSnowPiles.
/// </summary>
[Serializable]
public class ZoneData
{
    public CreatureData[] creatures;
    public CreatureData[] creaturesFromSnowPiles;
    public int min;
    public int max;
}
