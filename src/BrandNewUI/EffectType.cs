/*
 * Effect classification where Unknown is 0, so a default value is neither Buff nor Debuff.
 */
namespace BrandNewUI
{
	public enum EffectType
	{
		Unknown,
		Buff,
		Debuff
	}
}
