/*
 * Command "speech" that passes param[1] and true to the local player's MindSystem.Speech and
 * ignores any later arguments.
 */
using UnityEngine;

class SpeechCommand : ConsoleCommand
{
    public SpeechCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "speech <text> - makes player say <text>"; }
    }

    public override void Perform(string[] param)
    {
        console.LocalPlayer.MindSystem.Speech(param[1], true);
    }
}
