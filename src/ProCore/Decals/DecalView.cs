/*
 * Two decal view modes: Organizational (0) and Atlas (1).
 */
namespace ProCore.Decals
{
	public enum DecalView
	{
		Organizational,
		Atlas
	}
}
