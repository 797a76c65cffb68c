using System;

/// <summary>
/// A tile placed at a fixed offset from the center of its world.
/// </summary>
[Serializable]
public class TileData
{
    public string id;
    public Index offset;
    public Direction direction;
    public bool secondWorld;
}
