public abstract class ConsoleCommand
{
    protected readonly IConsole console;

    /// <summary>
    /// Gets the name of console command
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
        get
        {
            // The command name is the first space-separated word of Description, so each
            // Description must start with the typed command name.
            return Description.Split(' ')[0];
        }
    }

    public abstract string Description
    {
        get;
    }

    /// <summary>
    /// Commands keep the console they were built with for printing and lookups.
    /// </summary>
    public ConsoleCommand(IConsole console)
    {
        this.console = console;
    }

    /// <summary>
    /// Perform the specified command with specified arguments
    /// </summary>
    /// <param name="param">Command arguments</param>
    public abstract void Perform(string[] param);
}
