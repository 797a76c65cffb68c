/*
 * Console command named "sin", the first word of its Description. It equips the local player with
 * five fixed items and sets speed, attack speed and crit chance to fixed values. It then
 * regenerates the player and toggles god mode, toggling again when the first call returns false.
 * With a second argument "hell", it also starts an endless coroutine on the local player that
 * drops a torch at the player's position at a set interval.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

class EvvirixCommand : ConsoleCommand
{
    public EvvirixCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "sin - Evvirix's Utility"; }
    }

    public override void Perform(string[] param)
    {
        var pl = console.LocalPlayer;
        var inventory = pl.Inventory;
        var equip = pl.equipment;

        var armor = new Item("Vapor3LauraArmor", 1);
        var boots = new Item("Vapor3LauraBoots", 1);
        var hat = new Item("WendigoHat", 1);
        var claws = new Item("MutantClaws", 1);
        var diamond = new Item("CaveDiamond", 1);

        equip.AuthEquip(armor, DoubleSlotType.None);
        equip.AuthEquip(boots, DoubleSlotType.None);
        equip.AuthEquip(hat, DoubleSlotType.None);
        equip.AuthEquip(claws, DoubleSlotType.None);
        equip.AuthEquip(diamond, DoubleSlotType.First);

        pl.GetStat(StatType.Speed).value = 350;
        pl.GetStat(StatType.AttackSpeed).value = 600;
        pl.GetStat(StatType.CritChance).value = 100;

        pl.AuthRegen(false);
        if (!pl.ToggleGodeMode())
            pl.ToggleGodeMode();

        if (param.Length > 1 && param[1] == "hell")
        {
            float time = 0.3f;
            // The interval defaults to 0.3 seconds. A third argument overrides it, and a failed
            // TryParse leaves time at 0.
            if (param.Length > 2)
                float.TryParse(param[2], out time);

            console.LocalPlayer.StartCoroutine(SpawnTorches(time));
        }
    }

    private System.Collections.IEnumerator SpawnTorches(float time)
    {
        // Never exits by itself; it ends only when Unity stops the coroutine, such as when its
        // host object is disabled or destroyed.
        while (true)
        {
            ItemModel<ItemModelData>.ThrowLoot(console.Locator.ObjectCreator, new Item("Torch", 1), console.LocalPlayer.Position, console.LocalPlayer.UID);
            yield return new WaitForSeconds(time);
        }
    }
}
