using UnityEngine;

internal class EffectCommand : ConsoleCommand
{
    public override string Description => "effect <add|finish> <id> - add or finish effect <id>";

    public EffectCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        Player player = console.LocalPlayer;
        // The id comes first and the verb second, e.g. "effect Bleed finish"; any other second
        // word, or none, adds the effect.
        if (param.Length > 2 && param[2] == "finish")
        {
            player.CmdFinishEffect(param[1]);
        }
        else
        {
            player.CmdAddEffect(param[1], false);
        }
    }
}
