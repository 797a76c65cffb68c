class RespawnCommand : ConsoleCommand
{
    public RespawnCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "respawn - launch respawn on all tiles"; }
    }

    /// <summary>
    /// Does nothing whatever the arguments.
    /// </summary>
    public override void Perform(string[] param)
    {
    }
}
