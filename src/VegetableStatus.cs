/// <summary>
/// Planting stages, from NotPlanted (0) through Growed (3).
/// </summary>
public enum VegetableStatus
{
	NotPlanted,
	Planted,
	Growing,
	Growed
}
