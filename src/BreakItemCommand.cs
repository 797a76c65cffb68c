/*
 * Console command that sets the health of the local player's equipped item of a given ItemType to
 * a percentage of its maximum, after parsing both arguments and rejecting a missing or already
 * broken item.
 */
using UnityEngine;

public class BreakItemCommand : ConsoleCommand
{
    public BreakItemCommand(IConsole c) : base(c)
    {
    }

    public override string Description
    {
        get { return "break <itemType> <percent> - break item in equipment by a specified amount in percent of max hp"; }
    }

    public override void Perform(string[] param)
    {
        var player = console.Locator.ObjectCreator.Get<Player>(console.LocalPlayer.UID);
        ItemType itemType = EnumExtensions.TryParseEnum(param[1],(ItemType) (-1));

        if (itemType == 0)
        {
            console.Print("Can't parse item type");
            return;
        }

        int damagePercent;
        bool succed = int.TryParse(param[2], out damagePercent);

        if (!succed)
        {
            console.Print("Can't parse to int "+ param[2]);
            return;
        }

        var item = player.equipment.GetItem(itemType);

        if (item == null|| item.health <=0)
        {
            console.Print("Incorrect item");
            return;
        }
        // Dividing by 100f keeps the fraction: 50 percent of a healthMax of 80 gives 80 * 50 /
        // 100f = 40. The percent is not clamped, so 150 gives 120.
        item.health = item.healthMax * damagePercent / 100f;
        console.Print($"Item health was reduced to {item.health}");
    }
}
