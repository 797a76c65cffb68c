/*
 * Command "setpos" that parses every argument after the name as a float and sets the local
 * player's transform position directly from the first three values.
 */
using System;
using System.Linq;
using UnityEngine;

class SetPosCommand : ConsoleCommand
{
    public override string Description
    {
        get { return "setpos <x> <y> <z> - move player to point (<x>, <y>, <z>)"; }
    }

    public SetPosCommand(IConsole console) : base(console) {}

    public override void Perform(string[] param)
    {
        float[] pos = Array.ConvertAll(param.Skip(1).ToArray(), float.Parse);
        console.LocalPlayer.transform.position = new Vector3(pos[0], pos[1], pos[2]);
    }
}
