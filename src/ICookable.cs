/// <summary>
/// Contract with a single parameterless CmdCook call.
/// </summary>
public interface ICookable
{
	void CmdCook();
}
