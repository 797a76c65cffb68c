/// <summary>
/// Two orientation values; moreBetter is zero and so the default.
/// </summary>
public enum BetterOrientation
{
	moreBetter,
	lessBetter
}
