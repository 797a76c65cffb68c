/// <summary>
/// Byte-backed map view styles, three icon forms and two zone forms.
/// </summary>
public enum MapObjectViewType : byte
{
	IconMasked,
	IconClamped,
	IconClampedWithDistance,
	Zone,
	ZoneWithDistance
}
