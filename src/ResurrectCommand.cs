/*
 * Command "resurrect" that revives a dead player chosen by UID, falling back to the local player.
 * It resolves the Player through the object creator. It prints a message and stops when the UID
 * can't be parsed, no player exists, or the player is alive. Otherwise it calls CmdResurrect with
 * an invalid storage UID.
 */
using System;

public class ResurrectCommand : ConsoleCommand
{
    public ResurrectCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "resurrect <UID> - ressurect player with <UID>. If there is no UID - respawns local player"; }
    }

    public override void Perform(string[] param)
    {
        uint uid;
        // "me", an empty argument or a missing argument selects the local player.
        if (param.Length < 2 || String.IsNullOrEmpty(param[1]) || param[1].ToLower() == "me")
        {
            uid = console.LocalPlayer.UID;
        }
        else if (!uint.TryParse(param[1], out uid))
        {
            console.Print("Can't parse UID");
            return;
        }

        var pl = console.Locator.ObjectCreator.Get<Player>(uid);
        if (pl == null)
        {
            console.Print("Can't get Player in UID: " + uid);
            return;
        }

        if (!pl.Dead)
        {
            console.Print(String.Format("Can't ressurect Player with UID: {0} because it alive now", uid));
            return;
        }

        // Tells CmdResurrect whether the player is still in NearDeathState.
        var isNewDeath = pl.States.CurrentState is PlayerStateController.NearDeathState;
        pl.CmdResurrect(KeyValueStorage.UID.Invalid, isNewDeath);
    }
}
