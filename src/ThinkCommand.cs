/*
 * Command "think" that passes param[1] and true to the local player's MindSystem.Think and ignores
 * any later arguments.
 */
using UnityEngine;

class ThinkCommand : ConsoleCommand
{
    public ThinkCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "think <text> - show mind with <text>"; }
    }

    public override void Perform(string[] param)
    {
        console.LocalPlayer.MindSystem.Think(param[1], true);
    }
}
