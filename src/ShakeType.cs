/// <summary>
/// Shake modes: random each frame, or Sinusoidal.
/// </summary>
public enum ShakeType
{
	RandomPerFrame,
	Sinusoidal
}
