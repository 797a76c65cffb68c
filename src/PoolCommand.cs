/// <summary>
/// Command "pool". With no argument, it prints whether the global Pool is enabled along with its
/// Created and Pushed counters. With "on" or "off", it sets Pool.Enabled and prints a confirmation.
/// </summary>
class PoolCommand : ConsoleCommand
{
    public PoolCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "pool [on|off] - displays the current status of the object pool, or changes it"; }
    }

    public override void Perform(string[] param)
    {
        if (param.Length > 1)
        {
            string subcommand = param[1];
            switch (subcommand)
            {
                case "on":
                    Pool.Enabled = true;
                    console.Print("Pool enabled");
                    break;
                case "off":
                    Pool.Enabled = false;
                    console.Print("Pool disabled");
                    break;
                // Any other first argument is reported and leaves Pool.Enabled unchanged. Words
                // after the first argument are never read.
                default:
                    console.Print("Unrecognized parameter: " + subcommand);
                    break;
            }
        }
        else
        {
            // The printed status has a header line followed by three lines, for example "enabled:
            // disabled".
            console.Print(string.Format("pool status:\nenabled: {0}\ncreated: {1}\npushed: {2}",
                Pool.Enabled ? "enabled" : "disabled",
                Pool.Created,
                Pool.Pushed
            ));
        }
    }
}
