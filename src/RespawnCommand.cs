class RespawnCommand : ConsoleCommand
{
    public RespawnCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "respawn - launch respawn on all tiles"; }
    }

    /// <summary>
    /// Runs the daily object respawn now on every tile that this client holds; arguments are
    /// ignored.
    /// </summary>
    public override void Perform(string[] param)
    {
        foreach (var respawner in UnityEngine.Object.FindObjectsOfType<Respawner>())
        {
            if (respawner.HasAuthority)
                respawner.StartCoroutine("RespawnObjects");
        }
        console.Print("Respawn: launched");
    }
}
