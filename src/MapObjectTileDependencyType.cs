/// <summary>
/// Byte-backed rule for when a map object shows relative to the player's bundle.
/// </summary>
public enum MapObjectTileDependencyType : byte
{
	ShowAlways,
	ShowIfPlayerInBundle,
	ShowIfPlayerOutsideBundle
}
