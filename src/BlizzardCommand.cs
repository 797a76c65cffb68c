/*
 * Console command that finds the scene's WeatherController and, depending on the first argument,
 * starts a Blizzard storm or returns the weather to Clear, printing the outcome.
 */
using UnityEngine;

class BlizzardCommand : ConsoleCommand {
	public BlizzardCommand(IConsole console) : base( console )
	{
	}

	public override string Description {
		get { return "blizzard <OnOrOff> - changes current weather to Blizzard for 20 senconds"; }
	}

	public override void Perform(string[] param) {
        var weatherController = UnityEngine.Object.FindObjectOfType<WeatherController>();
        // param[1] is read without a length check, so "blizzard" alone throws; matching is
        // case-sensitive, so "On" falls to the default branch.
        switch ( param[1] ) {
            case "on":
                weatherController.DebugCommandActiveStorm(WeatherState.Blizzard);
				console.Print("Blizzard: Started");
				break;
            case "off":
                weatherController.DebugCommandActiveStorm(WeatherState.Clear);
				console.Print("Blizzard: Sky is clear now");
				break;
            default:
                console.Print("Blizzard: Incorrect command");
                break;
        }
	}
}
