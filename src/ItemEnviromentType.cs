/// <summary>
/// Byte-backed places where an item can be, from None at zero through Refrigerator at four.
/// </summary>
public enum ItemEnviromentType : byte
{
	None,
	Ground,
	Building,
	Inventory,
	Refrigerator
}
