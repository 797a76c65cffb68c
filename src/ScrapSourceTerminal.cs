/*
 * Base for terminals that players search for scrap. Synced data holds the searching player and a
 * timeout that is negative while no search runs, and the terminal is usable only then. On the
 * authority, AuthEnterSearchingState puts a player into tinkering state, registers the terminal
 * with that player and starts the timeout. OnUpdate ends the search when AuthCheckTimeout reports
 * it, and an interrupt command clears it. TryGenerateItem gives subclasses a weighted random
 * reward, and Error state turns usable children into obstacles.
 */
using KeyValueStorage;
using NetObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;

public class ScrapSourceTerminalData : TerminalData
{
    /// <summary>
    /// Player currently searching; written packed after the base fields and followed by the
    /// timeout, and read back in that order.
    /// </summary>
    public UID SearcherAvatarUID;
    public override NetDataType DataType { get { return NetDataType.ScrapSourceTerminal; } }

    /// <summary>
    /// Negative means no search is running; CanBeUsedBy relies on this and InterruptSearchingState
    /// resets it to -1.
    /// </summary>
    public float ExitSearchingStateTimeout = -1f;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.WritePackedUInt32((uint)SearcherAvatarUID);
        writer.Write(ExitSearchingStateTimeout);
    }

    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        SearcherAvatarUID = (UID)reader.ReadPackedUInt32();
        ExitSearchingStateTimeout = reader.ReadSingle();
    }
}

public class ScrapSourceTerminal : ScrapSourceTerminal<ScrapSourceTerminalData>
{
}

[RequireComponent(typeof(TinkeringBehaviour))]
public class ScrapSourceTerminal<T> : Terminal<T>, ITinkerable where T : ScrapSourceTerminalData, new()
{
    [SerializeField]
    private List<PossibleItemEntry> PossibleItems;
    protected List<PossibleItemEntry> PossibleItemsList { get { return PossibleItems; } }

    [SerializeField]
    private string ScrapSearchingResultSound;
    protected string SearchingSound { get { return ScrapSearchingResultSound; } }

    /// <summary>
    /// Initialized with empty handlers so raising them with no subscribers does not throw.
    /// </summary>
    public event Action<bool> EnterSearchingState = (bool a) => { };
    public event Action<UID> TinkeringRequested = (UID a) => { };

    public override void OnUpdate()
    {
        base.OnUpdate();

        if (HasAuthority == false)
        {
            return;
        }

        // Only the authority ends searches; the timeout is passed by reference, so the check can
        // update the synced field itself.
        if (AuthCheckTimeout(ref Data.ExitSearchingStateTimeout, 3f))
        {
            AuthExitSearchingState(Data.SearcherAvatarUID);
        }
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        // Interrupt commands arriving over the network end the search through
        // InterruptSearchingState.
        Identity.RegisterCommandHandler<ScrapSourceInterruptSearchingCmd>((cmd) =>
        {
            InterruptSearchingState(cmd.InterruptingPlayerUID);
        });
    }

    public override bool CanBeUsedBy(Player sender)
    {
        return Data.ExitSearchingStateTimeout < 0;
    }

    /// <summary>
    /// Puts children on the obstacle layer when received data is already in Error, not only when
    /// the Error perform plays.
    /// </summary>
    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        if (State == TerminalState.Error)
        {
            SetObstacle();
        }
    }
    #region Perform
    protected override void AuthPerformBroken(UID sender)
    {
        base.AuthPerformBroken(sender);
    }

    protected override void AuthPerformError(UID sender)
    {
        base.AuthPerformError(sender);
    }

    protected override void AuthPerformNonActive(UID sender)
    {
        base.AuthPerformNonActive(sender);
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
        SetObstacle();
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
    #region Tinkering
    /// <summary>
    /// Refuses unless the player exists, the terminal is free and the player is in NormalState.
    /// Then it switches the player to tinkering and registers this terminal with the player. It
    /// records the timeout and searcher before marking the data dirty.
    /// </summary>
    protected void AuthEnterSearchingState(UID sender)
    {
        if (!HasAuthority)
        {
            return;
        }

        var playerCandidate = Locator.ObjectCreator.Get<Player>(sender);
        if (playerCandidate == null || !CanBeUsedBy(playerCandidate) || !(playerCandidate.States.CurrentState is PlayerStateController.NormalState))
        {
            Debug.LogError("Can't set player in Searching state.");
            return;
        }

        playerCandidate.States.CmdSetTinkeringState();
        playerCandidate.SendCommand(new ScrapSourceBackMappingsCmd()
        {
            IsRegister = true,
            TerminalUID = this.UID
        });
        Data.ExitSearchingStateTimeout = StartTimeout();
        Data.SearcherAvatarUID = sender;

        SetDirty("Started searching timeout");
    }

    /// <summary>
    /// Returns the player to normal and removes the registration; a missing player is skipped
    /// without logging.
    /// </summary>
    protected virtual void AuthExitSearchingState(UID sender)
    {
        var player = Locator.ObjectCreator.Get<Player>(sender);
        if (player != null)
        {
            player.States.CmdNormal();
            player.SendCommand(new ScrapSourceBackMappingsCmd()
            {
                IsRegister = false,
                TerminalUID = this.UID
            });
        }
    }

    /// <summary>
    /// Setting the timeout to -1 frees the terminal for CanBeUsedBy and stops OnUpdate's timeout
    /// check from ending a search.
    /// </summary>
    public void InterruptSearchingState(UID interrupter)
    {
        var searchingPlayerCandidate = Locator.ObjectCreator.Get<Player>(interrupter);

        if (searchingPlayerCandidate != null)
        {
            searchingPlayerCandidate.States.CmdNormal();
        }

        Data.ExitSearchingStateTimeout = -1;

        SetDirty("Timer Stopped");
    }

    protected void AuthRequestTinkering(UID player)
    {
        if (!HasAuthority)
        {
            return;
        }

        TinkeringRequested(player);
    }

    public virtual void AuthPerformAfterTinkering(UID sender)
    {
    }
    #endregion
    #region Utility
    /// <summary>
    /// Weighted pick: the counter starts at -1 so entry i covers exactly Chance values of the roll.
    /// With chances 3, 5, 2 the roll is 0..9; 0-2 picks the first, 3-7 the second and 8-9 the
    /// third. Count is then clamped between 1 and the item's max amount.
    /// </summary>
    protected Item TryGenerateItem()
    {
        if (PossibleItemsList == null || !PossibleItemsList.Any())
        {
            Debug.LogError("ScrapSourceTerminal settings error: no possible items.");
            return null;
        }

        var fullChance = PossibleItemsList.Aggregate(0, (sum, pie) => sum + pie.Chance);

        var randomChance = UnityEngine.Random.Range(0, fullChance);

        int selectedItemId = -1;
        var chanceTrace = -1;
        while (chanceTrace < randomChance)
        {
            selectedItemId++;
            chanceTrace += PossibleItemsList[selectedItemId].Chance;
        }

        if (selectedItemId < 0)
        {
            Debug.LogError("ScrapSourceTerminal settings error: selected item id: " + selectedItemId);
            return null;
        }

        if (!Item.Exist(PossibleItemsList[selectedItemId].ItemId))
        {
            Debug.LogError("ScrapSourceTerminal settings error: probably invalid item id: " + PossibleItemsList[selectedItemId].ItemId);
            return null;
        }

        var selectedItem = new Item(PossibleItemsList[selectedItemId].ItemId, 1);
        selectedItem.Count = Mathf.Clamp(PossibleItemsList[selectedItemId].SpawnCount, 1, selectedItem.GetMaxAmount(null));

        return selectedItem;
    }

    /// <summary>
    /// Moves the object of every IUsable under this one to the Obstacle layer.
    /// </summary>
    private void SetObstacle()
    {
        var usables = GetComponentsInChildren<IUsable>();
        foreach (var usable in usables)
        {
            usable.GameObject.layer = LayerMask.NameToLayer("Obstacle");
        }
    }
    #endregion
}
