/*
 * Tower terminal that shows its laser object when Active, both when an Active perform is
 * visualised and when an Active state is restored after deserialisation. Performing it while
 * NonActive makes it Active, performs it and arms the optional next tower, so each tower unlocks
 * the one after it.
 */
using KeyValueStorage;
using UnityEngine;

public class LaserTowerTerminal : Terminal
{
    [SerializeField, Header("Laser Tower Settings")]
    private GameObject m_Laser;
    [SerializeField, Tooltip("Can be null")]
    private LaserTowerTerminal m_NextTowerForActivate;

    private void EnableLaser()
    {
        if (!m_Laser.activeInHierarchy)
        {
            m_Laser.SetActive(true);
        }
    }

    /// <summary>
    /// A tower loaded as Active gets its laser back here.
    /// </summary>
    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        if (State == TerminalState.Active)
        {
            EnableLaser();
        }
    }

    protected override void AuthPerformNonActive(UID sender)
    {
        base.AuthPerformActive(sender);
        // The next tower, while not yet active, is armed (NonActive); active towers further down
        // the chain are left alone.
        if (m_NextTowerForActivate != null && m_NextTowerForActivate.State != TerminalState.Active)
        {
            m_NextTowerForActivate.SendSetStateCmd(TerminalState.NonActive);
        }
        AuthSetState(TerminalState.Active);
        Perform();
    }

    protected override void VisualPerformActive(UID sender)
    {
        base.VisualPerformActive(sender);
        EnableLaser();
    }
}
