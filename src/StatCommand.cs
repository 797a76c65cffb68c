/*
 * Command "stat" that resolves the stat type named in param[1], creating and adding the stat if
 * the player lacks it, then adds the float in param[2]. For example, "stat Speed 5" raises Speed
 * by 5.
 */
using System;
using UnityEngine;

class StatCommand : ConsoleCommand
{
    public StatCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "stat <Health|Speed|Damage> <value> - add <value> to stat"; }
    }

    public override void Perform(string[] param)
    {
        var pl = console.LocalPlayer;
        var statType = Stat.Type(param[1]);
        
        var stat = pl.GetStat(statType);
        if (stat == null)
            pl.AddStat(stat = new Stat(statType));

        var incr = float.Parse(param[2]);
        stat.value += incr;
    }
}
