/// <summary>
/// Picks none, a single color channel, or the RGB average, minimum or maximum.
/// </summary>
public enum SgtNebulaSource
{
	None,
	Red,
	Green,
	Blue,
	Alpha,
	AverageRgb,
	MinRgb,
	MaxRgb
}
