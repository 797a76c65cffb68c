/// <summary>
/// Contract with a single parameterless CmdIgnite call.
/// </summary>
public interface IIgnitable
{
	void CmdIgnite();
}
