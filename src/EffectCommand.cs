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
        // The verb comes first and the id second, e.g. "effect finish Bleed"; any other first
        // word, or an id alone, adds the effect.
        if (param.Length > 2 && param[1] == "finish")
        {
            player.CmdFinishEffect(param[2]);
        }
        else
        {
            player.CmdAddEffect(param[param.Length > 2 ? 2 : 1], false);
        }
    }
}
