/*
 * Command "limit" that reads or sets the per-frame object create and delete limits kept in the
 * locator's DebugSettings. Missing arguments print the current values. A bad queue name or an
 * unparsable limit prints them followed by an error. Otherwise the parsed limit is written to the
 * chosen queue.
 */
using System;

public class ObjectLimitCommand : ConsoleCommand
{
    public ObjectLimitCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "limit <destroy|create> <limit> - set the limit of current queue. Accept with no args to see current values"; }
    }

    public override void Perform(string[] param)
    {
        // param[0] is the command name, so this check catches a missing queue or limit, including
        // a call with no arguments at all.
        if (param.Length < 3)
        {
            ShowCurrentValues();
            return;
        }

        var queue = param[1];
        if (queue.ToLower() != "destroy" && queue.ToLower() != "create")
        {
            ShowCurrentValues();
            console.Print("Wrong queue type");
            return;
        }

        int count;
        if (!int.TryParse(param[2], out count))
        {
            ShowCurrentValues();
            console.Print("Can't parse limit");
            return;
        }

        switch (queue)
        {
            case "destroy":
                console.Locator.DebugSettings.ObjectDeletePerFrame = count;
                break;

            case "create":
                console.Locator.DebugSettings.ObjectCreatePerFrame = count;
                break;
        }
    }

    /// <summary>
    /// Called before each error message so the user sees the current limits next to it.
    /// </summary>
    private void ShowCurrentValues()
    {
        console.Print("Delete per frame: " + console.Locator.DebugSettings.ObjectDeletePerFrame);
        console.Print("Create per frame: " + console.Locator.DebugSettings.ObjectCreatePerFrame);
    }
}
