/// <summary>
/// Passes the optional second word, or an empty string when it is absent, to the object creator's
/// FlushQueues; any filtering by that text happens inside FlushQueues.
/// </summary>
public class FlushCommand : ConsoleCommand
{
	public override string Description => "flush - flushes the create and destroy queue";

	public FlushCommand(IConsole console)
		: base(console)
	{
	}

	public override void Perform(string[] param)
	{
		string kind = "";
		if (param.Length > 1)
		{
			kind = param[1];
		}
		console.Locator.ObjectCreator.FlushQueues(kind);
	}
}
