/*
 * Console command that spawns a wolf or deer next to the local player and tames it once created. A
 * player who already has a valid creature is refused, and taming a deer also grants a
 * SleighCreator item.
 */
using NetObjects;
using Transport;
using UnityEngine;

public class CreateTamedCreature : ConsoleCommand
 {
    public CreateTamedCreature(IConsole console) : base(console)
    {
    }

    public override string Description
    {
        get { return "tame <wolf|deer> - create and tame new creature current Type"; }
    }

    public override void Perform(string[] param)
    {
        // Lower-cased so any casing is accepted; other names return without a message.
        string creatureType = param[1].ToLower();
        PlayerCreatures creatures = console.LocalPlayer.Creatures;
        Player player = console.LocalPlayer;

        if (creatureType != "wolf" && creatureType != "deer")
        {
            return;
        }

        if (creatures.HasValidCreature)
        {
            console.Print($"You are already owner of {creatures.Creature.UID}");
            return;
        }

        // make xxxx word with first capital letter
        creatureType = string.Format("{0}{1}", char.ToUpper(creatureType[0]), creatureType.Substring(1));
        // Vector3.right places the spawn one unit along world x from the player.
        var creatorPos = player.transform.position + Vector3.right;

        // The callback gets the created creature and sends the tame command for its UID;
        // creatureType was capitalised above, so it is compared with "Deer".
        console.Locator.ObjectCreator.RequestCreateWithPosition(creatureType, creatorPos, Quaternion.identity, (creature) => {
            player.SendCommand<TameCmd>(new TameCmd
            {
                CreatureName = "",
                Action = TameAction.Tame,
                CreatureUID = creature.UID
            });
            if (creatureType == "Deer")
            {
                player.Inventory.AuthAdd(new Item("SleighCreator", 1));
            }
        });
    }
}
