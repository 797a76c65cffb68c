/*
 * Lists networked objects within a radius of the local player, 10 m unless a number is given. Each
 * collider in the sphere is mapped to a NetIdentity, looking on parents first. The results are
 * de-duplicated and printed as "UID:name" lines after a count.
 */
using System.Linq;
using NetObjects;
using UnityEngine;

internal class NearCommand : ConsoleCommand
{
    public override string Description => "near [radius] - display a list of objects near the player in radius";

    public NearCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        Player player = console.LocalPlayer;
        if (player == null)
        {
            console.Print("Player is null");
            return;
        }
        float num = 10f;
        // float.TryParse sets num to 0 when parsing fails, so after the message the search still
        // runs, with a radius of 0.
        if (param.Length > 1 && !float.TryParse(param[1], out num))
        {
            console.Print("Couldn't parse radius parameter");
        }
        // Distinct runs before the null filter, so an object with several colliders is listed
        // once, and all colliders without an identity collapse into a single null that is then
        // removed.
        string[] array = (from i in (from c in Physics.OverlapSphere(player.Position, num)
                                     select ComponentHelper.FindComponentInGameObject<NetIdentity>(c.gameObject, ComponentHelper.SeekPriority.ParentFirst)).Distinct()
                          where i != null
                          select string.Format("{0}:{1}", i.UID, i.gameObject.name)).ToArray();
        console.Print($"Found {array.Length} objects in radius {num}\n{string.Join("\n", array)}");
    }
}
