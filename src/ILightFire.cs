/// <summary>
/// Contract with one parameterless LightFire call.
/// </summary>
public interface ILightFire
{
	void LightFire();
}
