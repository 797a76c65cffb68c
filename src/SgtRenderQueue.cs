/// <summary>
/// Render queue presets whose explicit values match Unity's built-in queues, such as Geometry at
/// 2000.
/// </summary>
public enum SgtRenderQueue
{
	Background = 1000,
	Geometry = 2000,
	AlphaTest = 2450,
	Transparent = 3000,
	Overlay = 4000
}
