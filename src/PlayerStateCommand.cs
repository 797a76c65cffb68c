/*
 * Command "state" that ignores its arguments and calls CmdNormal on the local player's state
 * controller.
 */
using UnityEngine;

class PlayerStateCommand : ConsoleCommand
{
    public PlayerStateCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "state Normal - set Player to Normal state"; }
    }

    public override void Perform(string[] param)
    {
        console.LocalPlayer.States.CmdNormal();
    }
}
