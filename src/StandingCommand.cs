/*
 * Command "standing" that looks up the local player by UID through the object creator and calls
 * TrySetStanding on its Control.
 */
using UnityEngine;

public class StandingCommand : ConsoleCommand
{
    public StandingCommand(IConsole c) : base(c)
    {
    }

    public override string Description
    {
        get { return "standing - repair tile command"; }
    }

    public override void Perform(string[] param)
    {
        console.Locator.ObjectCreator.Get<Player>(console.LocalPlayer.UID).Control.TrySetStanding();
    }
}
