/// <summary>
/// Three difficulty levels, Easy, Medium and Hard, with Easy as zero and default.
/// </summary>
public enum Difficulty
{
	Easy,
	Medium,
	Hard
}
