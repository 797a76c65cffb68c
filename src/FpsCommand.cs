/*
 * Toggles the first FPSShow component found in the scene on or off, printing a message when the
 * scene has none.
 */
using UnityEngine;

internal class FpsCommand : ConsoleCommand
{
    public override string Description => "fps - switch fps display on and off";

    public FpsCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        FPSShow fpsShow = Object.FindObjectOfType<FPSShow>();
        if (fpsShow == null)
        {
            console.Print("Couldn't find fps counter");
        }
        else
        {
            // Flipping enabled keeps the component in place, so the next call switches it back.
            fpsShow.enabled = !fpsShow.enabled;
        }
    }
}
