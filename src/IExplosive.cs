/// <summary>
/// Contract with a single parameterless CmdExplode call.
/// </summary>
public interface IExplosive
{
	void CmdExplode();
}
