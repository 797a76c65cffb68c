/*
 * Hint owner kind, None (0), Mouse or Overlap; IHint.ActivateHint defaults to None.
 */
namespace BrandNewUI
{
	public enum OwnerType
	{
		None,
		Mouse,
		Overlap
	}
}
