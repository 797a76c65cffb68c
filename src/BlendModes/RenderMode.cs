/*
 * Three rendering modes, Grab, UnifiedGrab and Framebuffer, numbered 0 to 2.
 */
namespace BlendModes
{
	public enum RenderMode
	{
		Grab,
		UnifiedGrab,
		Framebuffer
	}
}
