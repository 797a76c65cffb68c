/*
 * Overlays float, uint, double and ulong at offset 0, so a value's raw bits are read without
 * numeric conversion; float pairs with uint and double with ulong.
 */
using System.Runtime.InteropServices;

namespace Transport
{
	[StructLayout(LayoutKind.Explicit)]
	internal struct UIntFloat
	{
		[FieldOffset(0)]
		public float floatValue;

		[FieldOffset(0)]
		public uint intValue;

		[FieldOffset(0)]
		public double doubleValue;

		[FieldOffset(0)]
		public ulong longValue;
	}
}
