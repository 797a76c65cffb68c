/*
 * Command "transform", the first word of its Description, which calls AuthSetKaban on the local
 * player. It passes true for "on" and false for "off", and prints "transform: Incorrect command"
 * for any other argument.
 */
using System;
using UnityEngine;

class SuitCommand : ConsoleCommand
{
    public SuitCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "transform <on/off> - ebables/disables root trsnaform"; }
    }

    public override void Perform(string[] param)
    {
        var weather = UnityEngine.Object.FindObjectOfType<WeatherController>();
        switch (param[1])
        {
            case "on":
                console.LocalPlayer.AuthSetKaban(true);
                break;

            case "off":
                console.LocalPlayer.AuthSetKaban(false);
                break;

            default:
                console.Print("transform: Incorrect command");
                break;
        }
    }
}
