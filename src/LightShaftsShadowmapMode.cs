/// <summary>
/// Two shadowmap modes for light shafts, Dynamic by default or Static.
/// </summary>
public enum LightShaftsShadowmapMode
{
	Dynamic,
	Static
}
