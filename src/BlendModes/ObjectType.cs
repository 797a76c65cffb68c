/*
 * Object kinds: Unknown (0), then UI, UI font, sprite, mesh and particle defaults.
 */
namespace BlendModes
{
	public enum ObjectType
	{
		Unknown,
		UIDefault,
		UIDefaultFont,
		SpriteDefault,
		MeshDefault,
		ParticleDefault
	}
}
