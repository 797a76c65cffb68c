/*
 * Command "timescale" that, when given an argument, parses it as a float into Unity's
 * Time.timeScale, then prints the current scale in either case.
 */
using UnityEngine;

class TimescaleCommand : ConsoleCommand
{
    public TimescaleCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "timescale - display or change current time scale"; }
    }

    public override void Perform(string[] param)
    {
        if (param.Length > 1)
            Time.timeScale = float.Parse(param[1]);
        console.Print("Time scale: " + Time.timeScale);
    }
}
