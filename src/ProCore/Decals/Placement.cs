/*
 * Decal placement: Fixed (0) or Random (1).
 */
namespace ProCore.Decals
{
	public enum Placement
	{
		Fixed,
		Random
	}
}
