/*
 * Command "w" that prepares the local player in one step. It adds three dynamite and equips five
 * fixed items. It sets speed, attack speed and crit chance, regenerates the player, and toggles
 * god mode, toggling again if the first call returns false. It adds four quest items to the
 * locator's quest system. Finally, it moves the player to the first tile with id "Vapor-10",
 * placing it a third of a tile in and 20 units up, updating its tile code and setting it standing.
 */
using System;
using System.Linq;
using UnityEngine;

public class WendigoCommand : ConsoleCommand
{
    public WendigoCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "w - all shit for wendigoQuest"; }
    }

    public override void Perform(string[] param)
    {
        var pl = console.LocalPlayer;
        var world = pl.Locator.ObjectCreator.World;
        var inventory = pl.Inventory;
        var equip = pl.equipment;

        var armor = new Item("Vapor3LauraArmor", 1);
        var boots = new Item("Vapor3LauraBoots", 1);
        var hat = new Item("WendigoHat", 1);
        var claws = new Item("MutantClaws", 1);
        var diamond = new Item("CaveDiamond", 1);
        
        inventory.AuthAdd(new Item("Dynamite", 3));
        
        equip.AuthEquip(armor, DoubleSlotType.None);
        equip.AuthEquip(boots, DoubleSlotType.None);
        equip.AuthEquip(hat, DoubleSlotType.None);
        equip.AuthEquip(claws, DoubleSlotType.First);
        equip.AuthEquip(diamond, DoubleSlotType.First);

        pl.GetStat(StatType.Speed).value = 350;
        pl.GetStat(StatType.AttackSpeed).value = 600;
        pl.GetStat(StatType.CritChance).value = 100;

        pl.AuthRegen(false);
        // ToggleGodeMode runs a second time only when the first call returns false.
        if (!pl.ToggleGodeMode())
            pl.ToggleGodeMode();
        
        console.Locator.QuestSystem.AddQuestItem(new Item("PortalCrystalSample", 1));
        console.Locator.QuestSystem.AddQuestItem(new Item("Floppydisk", 1));
        console.Locator.QuestSystem.AddQuestItem(new Item("LauraDiskIntellect", 1));
        console.Locator.QuestSystem.AddQuestItem(new Item("LaboratoryKeyCard", 1));
        
        var id = "Vapor-10";
        Index index;
        // When no tile has this id, none of the placement steps run and the player stays where it
        // was.
        if (TryFindCoordinates(world, id, out index))
        {
            pl.transform.position = new Vector3((index.x + 1f/3f) * TileTemplate.size, 20f, (index.y + 1f/3f) * TileTemplate.size);
            pl.Identity.UpChangeTileCode(TileTemplate.GetIndex(pl.transform.position).ToCode());
            pl.Control.TrySetStanding();
        }
        
    }

    /// <summary>
    /// Scans x as the outer loop and y as the inner loop, returning the first tile whose id
    /// matches.
    /// </summary>
    private bool TryFindCoordinates(World world, string id, out Index index)
    {
        for (int i = 0; i < world.WorldData.width; i++)
        {
            for (int j = 0; j < world.WorldData.height; j++)
            {
                index = new Index(i, j);
                if (world.GetTileId(index) == id)
                {
                    return true;
                }
            }
        }
        // On no match, index is set to (0, 0) only to satisfy the out parameter.
        index = new Index(0, 0);
        return false;
    }
}
