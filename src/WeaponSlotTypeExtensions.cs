/// <summary>
/// Maps First to Second and Second to First, keeps None as None, and throws
/// InvalidOperationException for any other value.
/// </summary>
public static class WeaponSlotTypeExtensions
{
    public static DoubleSlotType Other(this DoubleSlotType slotType)
    {
        switch (slotType)
        {
            case DoubleSlotType.None:
                return DoubleSlotType.None;
            case DoubleSlotType.First:
                return DoubleSlotType.Second;
            case DoubleSlotType.Second:
                return DoubleSlotType.First;
            default:
                throw new System.InvalidOperationException($"Unknown slot type: {slotType}");
        }
    }
}
