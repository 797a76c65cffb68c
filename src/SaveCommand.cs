/*
 * Command "save" that ignores its arguments and only prints a fixed message saying the command is
 * unsupported without Player.local.
 */
using UnityEngine;

class SaveCommand : ConsoleCommand
{
    public SaveCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "save [fail] - force autosave game. With 'fail' parameter switches on and off emulate fail more for all save operations"; }
    }

    public override void Perform(string[] param)
    {
        console.Print("This command is unsupported without Player.local (please restore)");
    }
}
