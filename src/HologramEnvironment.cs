/// <summary>
/// Two hologram environments, Bunker as the default and Hawaii.
/// </summary>
public enum HologramEnvironment
{
	Bunker,
	Hawaii
}
