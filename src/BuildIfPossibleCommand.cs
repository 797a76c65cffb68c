/*
 * Console command that passes the id in its first argument to the local player's Buildings so the
 * player enters building state for that id.
 */
using UnityEngine;

using BrandNewUI;

using KeyValueStorage;
using NetObjects;
using Random = System.Random;

internal class BuildIfPossibleCommand : ConsoleCommand
{
    public BuildIfPossibleCommand(IConsole console) : base(console)
    {
    }

    public override string Description
    {
        get { return "build <id> - for buildings testing"; }
    }

    public override void Perform(string[] param)
    {
        string id = param[1];

        console.LocalPlayer.Buildings.AuthEnterToBuildingState(id);
    }
}
