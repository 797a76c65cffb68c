/*
 * Names the latest format version, FormatVersion.v0_12_10, as a compile-time constant.
 */
namespace KeyValueStorage
{
	public static class FormatVersionUtils
	{
		public const FormatVersion Latest = FormatVersion.v0_12_10;
	}
}
