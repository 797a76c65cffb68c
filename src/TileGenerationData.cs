/// <summary>
/// Tile generation record made of a string tile id, an Index and a Direction.
/// </summary>
public struct TileGenerationData
{
	public string tileId;

	public Index index;

	public Direction dir;
}
