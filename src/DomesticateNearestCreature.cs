/*
 * Tames the creature nearest the local player within 10 m whose Id is one of the four listed deer
 * and wolf types. It gathers colliders in a sphere around the player, keeps those that carry a
 * Creature component with an allowed Id, and sorts them by squared distance. It then sends a tame
 * command with the closest creature's UID, or throws when none qualifies.
 */
using System;
using System.Linq;
using UnityEngine;

internal class DomesticateNearestCreature : ConsoleCommand
{
    private const float RADIUS = 10f;

    public override string Description => "dmsct - Domesticate nearest creature (radius = " + RADIUS + "m)";

    public DomesticateNearestCreature(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        Player player = console.LocalPlayer;
        string[] validCreatures = new string[4] { "Deer", "Deer2", "Wolf", "Wolf2" };
        // GetComponent looks only on each collider's own game object. Squared distance gives the
        // same order as true distance without a square root; a creature with several colliders may
        // appear more than once, but only the first result is used.
        Creature creature = Physics.OverlapSphere(player.Position, RADIUS)
            .Select((Collider c) => c.GetComponent<Creature>())
            .Where((Creature c) => c != null && validCreatures.Contains(c.Id))
            .OrderBy((Creature c) => (c.Position - player.Position).sqrMagnitude)
            .FirstOrDefault();
        if (creature == null)
        {
            // An exception here reaches whatever invokes Perform, so no tame command is sent.
            throw new Exception("Cand find any creature you can tame");
        }
        player.Creatures.CmdTame(creature.UID);
    }
}
