/*
 * Command "tgraph" that, when running outside the Unity editor, prints a warning in red italic
 * rich text and returns.
 */
using UnityEngine;

class ToggleAiGraphCommand : ConsoleCommand
{
    public ToggleAiGraphCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "tgraph - Toggle shownig AI navigation graph"; }
    }

    public override void Perform(string[] param)
    {
        if (!Application.isEditor)
        {
            console.Print("<color=red><i>This is editor only command</i></color>");
            return;
        }
    }
}
