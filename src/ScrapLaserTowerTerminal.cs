/*
 * Laser tower whose activation costs scrap. When performed while NonActive, a player holding at
 * least m_ScrapCount scrap has that amount removed inside a transaction that then runs the normal
 * tower activation; a player with too little gets the m_ScrapNoMindID thought instead.
 */
using KeyValueStorage;
using NetObjects;
using UnityEngine;

public class ScrapLaserTowerTerminal : LaserTowerTerminal
{
    [SerializeField]
    private int m_ScrapCount = 5;
    [SerializeField]
    private string m_ScrapNoMindID;

    private const string ScrapID = "Scrap";

    protected override void AuthPerformNonActive(UID sender)
    {
        Player player = Locator.ObjectCreator.Get<Player>(sender);

        if(player.Inventory.CountTotal(ScrapID) >= m_ScrapCount)
        {
            TryTransactionWithSimple(player.Inventory, () =>
            {
                player.Inventory.AuthRemove(ScrapID, m_ScrapCount);
                base.AuthPerformNonActive(sender);
            });
        }
        else
        {
            player.MindSystem.Think(m_ScrapNoMindID, true);
        }
    }
}
