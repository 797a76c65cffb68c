/// <summary>
/// Two spacetime effects, Pinch as the default or Offset.
/// </summary>
public enum SgtSpacetimeEffect
{
	Pinch,
	Offset
}
