/// <summary>
/// Command "return" that ignores its arguments and calls AuthMoveToRespawnPoint on the local
/// player.
/// </summary>
class ReturnCommand : ConsoleCommand
{
    public ReturnCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "return - returns the player to the start tile"; }
    }

    public override void Perform(string[] param)
    {
        console.LocalPlayer.AuthMoveToRespawnPoint();
    }
}
