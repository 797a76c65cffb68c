/*
 * Command "tinkering" that sets the local player's TinkeringDuration to 3.5 for "on" or 0 for
 * "off". Any other argument leaves it unchanged, and a missing argument throws on param[1].
 */
using UnityEngine;

public class TinkeringDurationCommand : ConsoleCommand
{
    public TinkeringDurationCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "tinkering <on/off> - enable/disable tinkering animation"; }
    }

    public override void Perform(string[] param)
    {
        var command = param[1];
        switch (command)
        {
            case "on": 
                console.LocalPlayer.TinkeringController.TinkeringDuration = 3.5f;
                break;
                
            case "off": 
                console.LocalPlayer.TinkeringController.TinkeringDuration = 0f;
                break;
        }
    }
}
