/*
 * Marks the local player as hidden from creatures by changing the tag on the player's inventory
 * game object.
 */
using UnityEngine;

internal class HideCommand : ConsoleCommand
{
    public override string Description => "hide - hides the player from creatures";

    public HideCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        // Nothing here restores the previous tag, so the change lasts until other code retags the
        // object.
        console.LocalPlayer.Inventory.tag = "HidedPlayer";
    }
}
