/*
 * Console command that, with authority over DayNightControl, advances its time by one full day
 * cycle length per requested day; without authority it prints a message and stops.
 */
using NetObjects;

public class DaysCommand : ConsoleCommand {
	public override string Description
	{
		get { return "days <count> - fast-forward <count> days"; }
	}

	public DaysCommand(IConsole con) : base(con)
	{
	}
	
	public override void Perform(string[] param)
	{
		var dnc = console.Locator.DayNightControl;

		if (!dnc.HasAuthority)
		{
			console.Print("You need an authority over DayNightControl in order to execute this command.");
			return;
		}
		var days = int.Parse(param[1]);
		for (var i = 0; i < days; i++)
		{
			dnc.AuthSetTime(dnc.Time + dnc.DayCycleLength);
		}
	}
}
