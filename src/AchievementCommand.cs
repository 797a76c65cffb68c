/*
 * Console command that resets all Steam user stats for the current user, with the true argument
 * also clearing achievements, then confirms in the console.
 */
using KeyValueStorage;
using UnityEngine;
using NetObjects;

public class AchievementCommand : ConsoleCommand {

    public override string Description {
        get { return "clearAchievements - clear all Steam Achievements"; }
    }

    public AchievementCommand(IConsole console) : base(console) {

    }

    public override void Perform(string[] param)
    {
        Steamworks.SteamUserStats.ResetAllStats(true);
        console.Print("Achievements cleared");
    }
}
