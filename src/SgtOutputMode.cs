/// <summary>
/// Output scaling, Linear by default or Logarithmic.
/// </summary>
public enum SgtOutputMode
{
	Linear,
	Logarithmic
}
