/*
 * Console command with three forms: "pathf <value>" sets the shared AIWalker path-finding time,
 * "for <nickname> <id> [count]" spawns creatures around another player, and "<id> [count]" spawns
 * them around the local player. Creature ids are checked against the "Creatures" prefab group.
 * Each creature is requested at a random point around the chosen player from
 * Vector3Extension.Random with 5f.
 */
using System;
using System.Linq;
using UnityEngine;

internal class CreatureCommand : ConsoleCommand
{
    public CreatureCommand(IConsole console) : base(console)
    {
    }

    public override string Description
    {
        get { return "creature <id> [count=1] - add [count] <id> creatures around the player  creature <pathf> [value]"; }
    }

    private bool ValidateCreatureId(string id)
    {
        var creatureIds = PrefabStorage.GetGroupIds("Creatures");
        return creatureIds.Any(i => i == id);
    }
    
    public override void Perform(string[] param)
    {
        if (param[1] == "pathf")
        {
            var t = float.Parse(param[2]);
            AIWalker<AIWalkerData>.FindingTime = t;
            console.Print($"<i>Current path update frequency: {t}.</i>");
            return;
        }
        if (param[1] == "for")
        {
            // Nicknames are compared with spaces removed, so "Big Wolf" is typed as "BigWolf"; an
            // unknown name silently does nothing.
            var pinfo = console.Locator.ObjectCreator.DirectorReplica.PlayerInfos.Where(inf => inf.PlayerId.ToNickname().Replace(" ", "") == param[2]).FirstOrDefault();
            if (pinfo != null)
            {
                var id = param[3];
                if (!ValidateCreatureId(id))
                {
                    console.Print($"<i>Invalid creature id: {id}.</i>");
                    return;
                }

                var player = console.Locator.ObjectCreator.Get<Player>(pinfo.PlayerUID);
                // The count defaults to 1; with 0 or a negative count the loop does not run.
                var count = param.Length > 4 ? int.Parse(param[4]) : 1;
                for (var i = 0; i < count; i++)
                {
                    var pos = Vector3Extension.Random(player.transform.position, 5f);
                    // Requests go through the target player's own NetIdentity LocalClient create
                    // handler.
                    player.GetComponent<NetObjects.NetIdentity>().LocalClient.ObjectCreateHandler.RequestCreateWithPosition(id, pos,
                        Quaternion.identity);
                }
            }

            return;
        }
        var name = param[1];
        if (!ValidateCreatureId(name))
        {
            console.Print($"<i>Invalid creature id: {name}.</i>");
            return;
        }
        var localPlayer = console.LocalPlayer;
        var c = param.Length > 2 ? int.Parse(param[2]) : 1;
        for (var i = 0; i < c; i++)
        {
            var pos = Vector3Extension.Random(localPlayer.transform.position, 5f);
            localPlayer.GetComponent<NetObjects.NetIdentity>().LocalClient.ObjectCreateHandler.RequestCreateWithPosition(name, pos,
                Quaternion.identity);
        }
    }
}
