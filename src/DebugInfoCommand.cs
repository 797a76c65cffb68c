/*
 * Console command that prints an object's DebugInfo. With no argument it prints the local
 * player's; otherwise it prints the object found by the numeric UID argument, or a not-found
 * message.
 */
using UnityEngine;
using NetObjects;

class DebugInfoCommand : ConsoleCommand
{
    public DebugInfoCommand(IConsole console) : base(console)
    {
    }

    public override string Description
    {
        get { return "dinfo <uid> - print debug info of object with <uid>"; }
    }

    public override void Perform(string[] param)
    {
        var player = console.LocalPlayer;
        var totalUID = player.UID;

        if (param.Length < 2)
        {
            console.Print(player.DebugInfo);
            return;
        }

        // uint.Parse throws on a non-numeric or negative argument before any lookup.
        var uid = uint.Parse(param[1]);
        var obj = player.Locator.ObjectCreator.FindInstance((KeyValueStorage.UID)uid);

        if (obj == null)
        {
            console.Print("Coundn't find object with uid "+uid);
            return;
        }

        console.Print(obj.DebugInfo);
    }
}
