/*
 * Terminal a player can use once from close range. While non-active it asks for tinkering. When
 * tinkering finishes it sends the player's inventory a scrap count drawn from the possible-item
 * table, thrown from the nearest point on its collider. It then switches to Error so it can't be
 * used again. Most Perform overrides only forward to the base class.
 */
using KeyValueStorage;
using NetObjects;
using System;
using UnityEngine;
using Transport;

public class BrokenVenhicleTerminal : ScrapSourceTerminal
{
    #region Init
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
    }

    /// <summary>
    /// Besides the base check that no search is running, requires NonActive state, an enabled
    /// collider, and the player within usableDistance of the collider's bounds, compared as squared
    /// lengths.
    /// </summary>
    public override bool CanBeUsedBy(Player sender)
    {
        if (!base.CanBeUsedBy(sender)) return false;
        if (State != TerminalState.NonActive) return false;

        var collider = GetComponent<Collider>();
        if (collider == null || collider.enabled == false) return false;
        if ((collider.ClosestPointOnBounds(sender.transform.position) - sender.transform.position).sqrMagnitude > usableDistance * usableDistance) return false;
        return true;
    }
    #endregion
    #region Perform
    protected override void AuthPerformBroken(UID sender)
    {
        base.AuthPerformBroken(sender);
    }

    protected override void AuthPerformError(UID sender)
    {
        base.AuthPerformError(sender);
    }

    /// <summary>
    /// After the base handling, raises TinkeringRequested for the sender through the base class.
    /// </summary>
    protected override void AuthPerformNonActive(UID sender)
    {
        base.AuthPerformNonActive(sender);
        AuthRequestTinkering(sender);
    }

    protected override void AuthPerformActive(UID sender)
    {
        base.AuthPerformActive(sender);
    }

    protected override void VisualPerformBroken(UID sender)
    {
        base.VisualPerformBroken(sender);
    }

    protected override void VisualPerformError(UID sender)
    {
        base.VisualPerformError(sender);
    }

    protected override void VisualPerformNonActive(UID sender)
    {
        base.VisualPerformNonActive(sender);
    }

    protected override void VisualPerformActive(UID sender)
    {
        base.VisualPerformActive(sender);
    }
    #endregion
    #region Public
    /// <summary>
    /// The authority and NonActive checks mean the reward is given at most once, since AuthGiveItem
    /// ends by leaving NonActive.
    /// </summary>
    public override void AuthPerformAfterTinkering(UID sender)
    {
        base.AuthPerformAfterTinkering(sender);

        if (!HasAuthority)
        {
            return;
        }

        if (State != TerminalState.NonActive)
        {
            return;
        }

        AuthGiveItem(sender);

        if (!string.IsNullOrEmpty(SearchingSound))
            Sound.CmdPlay(SearchingSound, 10f, true, false);
    }
    #endregion
    #region Private
    private void AuthGiveItem(UID sender)
    {
        var possibleItem = TryGenerateItem();
        if (possibleItem == null)
        {
            Debug.LogError("Unablle to generate item");
            return;
        }

        var player = Locator.ObjectCreator.Get<Player>(sender);
        if (player == null)
        {
            Debug.LogErrorFormat("Cant find player object with UID: {0}", sender);
            return;
        }

        // Nearest point on the collider to the player; the offset to the player then has its y
        // replaced by this point's height.
        var point = GetComponent<Collider>().ClosestPointOnBounds(player.transform.position);

        var dif = player.transform.position - point;

        dif.y = point.y;

        // Each direction adds to the offset a copy of it turned a quarter turn around the vertical
        // axis, one each way, so they point diagonally to either side.
        var LDirection = dif + new Vector3(dif.z, dif.y, -dif.x);
        var RDirection = dif + new Vector3(-dif.z, dif.y, dif.x);

        // Tries the left diagonal first, then the right, each counted as blocked if a ray of
        // length 2 hits anything. If both are blocked, a small random velocity is used,
        // forward-biased along z. Vertical velocity is removed afterwards.
        var scrapVelocity = Physics.Raycast(new Ray(point, LDirection), 2) ? (Physics.Raycast(new Ray(point, RDirection), 2) ? new Vector3(
                    UnityEngine.Random.Range(-0.25f, 0.25f),
                    0,
                    UnityEngine.Random.Range(0.25f, 0.35f)) : RDirection.normalized * 0.15f) : LDirection.normalized * 0.15f;

        scrapVelocity.y = 0;

        var throwPosition = point + new Vector3(0, 0.5f, 0);

        // Only the generated item's count is sent; its item id is not used here.
        SendCommand(new InvAddScrapCmd()
        {
            Receiver = (uint)sender,
            ThrowForce = scrapVelocity,
            ThrowPosition = throwPosition,
            ScrapCount = possibleItem.Count
        });

        AuthSetState(TerminalState.Error);
        AuthPerform();
    }
    #endregion
}
