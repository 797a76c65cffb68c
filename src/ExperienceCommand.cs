/// <summary>
/// Adds the number in param[1] to the Value of every Experience entry of the local player; the text
/// is parsed with float.Parse inside the loop, so a missing or non-numeric argument throws before
/// anything changes.
/// </summary>
internal class ExperienceCommand : ConsoleCommand
{
    public override string Description => "experience <value> - add <value> to all experience";

    public ExperienceCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        foreach (Experience experience in console.LocalPlayer.Experience)
        {
            experience.Value += float.Parse(param[1]);
        }
    }
}
