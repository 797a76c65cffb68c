/*
 * Overlays a 16-byte decimal with two ulongs at offsets 0 and 8, so its raw bits can be read or
 * written directly.
 */
using System.Runtime.InteropServices;

namespace Transport
{
	[StructLayout(LayoutKind.Explicit)]
	internal struct UIntDecimal
	{
		[FieldOffset(0)]
		public decimal decimalValue;

		[FieldOffset(0)]
		public ulong longValue1;

		[FieldOffset(8)]
		public ulong longValue2;
	}
}
