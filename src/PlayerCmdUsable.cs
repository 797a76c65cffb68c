/*
 * Usable command on a Player that other players may trigger only while IsActive is set; an
 * authoritative use raises TinkeringRequested, and AuthPerformAfterTinkering raises
 * UsedAuthAfterTinkering.
 */
using System;
using NetObjects;
using UnityEngine;

[RequireComponent(typeof(Player))]
public class PlayerCmdUsable : UsableCmd, ITinkerable {

    private Player m_Player;
    public Player Player => m_Player ?? (m_Player = GetComponent<Player>());

    private bool m_IsActive;
    public bool IsActive {
        get { return m_IsActive; }
        set { m_IsActive = value; }
    }

    /// <summary>
    /// The no-op default handler lets the event be raised without a null check.
    /// </summary>
    public event Action<KeyValueStorage.UID> TinkeringRequested = a => {};

    public override bool IsEnabled {
        get {
            if (!base.IsEnabled) {
                return false;
            }

            return m_IsActive;
        }
    }

    public override void AuthPerform(KeyValueStorage.UID sender) {
        base.AuthPerform(sender);
        TinkeringRequested(sender);
    }

    public override bool CanBeUsedBy(Player sender) {
        if (!base.CanBeUsedBy(sender)) {
            return false;
        }

        // The owning player is refused, so nobody uses this command on themselves.
        return m_IsActive && sender.UID != Player.UID;
    }

    public event Action<KeyValueStorage.UID> UsedAuthAfterTinkering = a => {};

    public void AuthPerformAfterTinkering(KeyValueStorage.UID sender) {
        UsedAuthAfterTinkering(sender);
    }

}
