/// <summary>
/// Signed-byte tags where None is -1, so Spoilable starts at 0.
/// </summary>
public enum ItemTag : sbyte
{
	None = -1,
	Spoilable,
	Incendiary,
	Throwable
}
