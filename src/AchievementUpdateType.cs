/// <summary>
/// Two ways an achievement value can change, Increase (zero and default) or Replace.
/// </summary>
public enum AchievementUpdateType
{
	Increase,
	Replace
}
