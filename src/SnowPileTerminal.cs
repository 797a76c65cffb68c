/*
 * Snow pile that players search once. At creation it rolls whether it hides a creature. Active
 * piles spawn one from the zone's snow-pile table when performed, while NonActive piles ask for
 * tinkering and then throw loot above the pile. Either way the pile ends in Error. After serialize
 * or deserialize in Error, the pile's colliders and mesh are hidden, the destroyed model is shown
 * and child particles are enabled.
 */
using KeyValueStorage;
using NetObjects;
using System;
using System.Linq;
using UnityEngine;

public class SnowPileTerminal : ScrapSourceTerminal
{
    [SerializeField]
    private ushort CreatureGenerationPercent;

    [SerializeField]
    private Transform SnowPileDestroyed;

    #region Overrides
    public override void CreateInitialData()
    {
        base.CreateInitialData();

        // Active only if the percent roll succeeds and the zone's table yields a creature; the
        // creature is drawn again in AuthPerformActive, so it may differ from this check's pick.
        Data.State = CalculateIfCreature() && GetCreatureID() != null ? TerminalState.Active : TerminalState.NonActive;
    }

    protected override void PostSerialize()
    {
        base.PostSerialize();
        if (State == TerminalState.Error)
        {
            SetBrokenView();
            PlayParticleEffects();
        }
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        if (State == TerminalState.Error)
        {
            SetBrokenView();
            PlayParticleEffects();
        }
    }

    /// <summary>
    /// Accepts both NonActive and Active, and also needs an enabled collider with the player within
    /// usableDistance of its bounds.
    /// </summary>
    public override bool CanBeUsedBy(Player sender)
    {
        if (!base.CanBeUsedBy(sender)) return false;
        if (State != TerminalState.NonActive && State != TerminalState.Active) return false;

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
    /// Does not call the base; it only requests tinkering.
    /// </summary>
    protected override void AuthPerformNonActive(UID sender)
    {
        AuthRequestTinkering(sender);
    }

    /// <summary>
    /// Spawns at the pile's position with no rotation, then enters Error whether or not a creature
    /// was found.
    /// </summary>
    protected override void AuthPerformActive(UID sender)
    {
        var id = GetCreatureID();
        if (id != null)
        {
            LocalClient.ObjectCreateHandler.RequestCreateWithPosition(id, transform.position, Quaternion.identity, false);
        }
        else
        {
            Debug.LogError("GetCreatureID has been not return some creature for spawn");
        }

        AuthSetState(TerminalState.Error);
        AuthPerform();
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

    #region Tinkering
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

        var possibleItem = TryGenerateItem();

        if (possibleItem != null)
        {
			// Loot starts 0.1 above the top of the bounds of the parent's Snow_Pillow child
			// collider.
			var bounds = transform.parent.Find ("Snow_Pillow").GetComponent<Collider>().bounds;
			var throwPosition = bounds.center + new Vector3 (0, bounds.extents.y + 0.1f, 0);
			ItemModel<ItemModelData>.ThrowLoot (Locator.ObjectCreator, possibleItem, throwPosition, UID);

			if (!string.IsNullOrEmpty(this.SearchingSound))
				this.Sound.CmdPlay(this.SearchingSound, 10f, true, false);
			else
				Debug.Log ("Missed sound for ScrapSearchingResultSound");
        }

        // Error is set even when no item was generated, so the pile can't be searched again.
        AuthSetState(TerminalState.Error);
        AuthPerform();
    }
    #endregion
    #region Utility
    /// <summary>
    /// Same weighted pick as TryGenerateItem, over the creature chances of the zone this tile
    /// belongs to; a total of zero or less gives null.
    /// </summary>
    private string GetCreatureID()
    {
        var temlpateUID = Locator.World.GetTileUID(TileTemplate.GetIndex(transform.position));
        var templateRecord = Locator.ObjectCreator.Get<TileTemplate>(temlpateUID);
        var creatursData = Locator.World.WorldData.zones[templateRecord.Zone].creaturesFromSnowPiles; 
        var fullChance = Enumerable.Aggregate<CreatureData, int>(creatursData, 0, (sum, c) => sum + c.chance);
        if (fullChance <= 0)
        {
            return null;
        }
        var random = UnityEngine.Random.Range(0, fullChance);
        var selected = -1;
        var acc = -1;
        while (acc < random)
        {
            selected++;
            acc += creatursData[selected].chance;
        }
        if (selected < 0)
        {
            return null;
        }
        else
        {
            return creatursData[selected].id;
        }
    }

    /// <summary>
    /// Integer Range excludes 101, so rolls are 1..100: a percent of 30 succeeds on 30 rolls, 0
    /// never and 100 or more always.
    /// </summary>
    private bool CalculateIfCreature()
    {
        return UnityEngine.Random.Range(1, 101) <= this.CreatureGenerationPercent;
    }

    private void SetBrokenView()
    {
        var cols = this.GetComponents<Collider>();
        foreach (var col in cols)
        {
            col.enabled = false;
        }

        GetComponent<MeshRenderer>().enabled = false;
        SnowPileDestroyed.gameObject.SetActive(true);
    }

    private void PlayParticleEffects()
    {
        ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>(true);

        foreach (var ps in particleSystems)
        {
            ps.gameObject.SetActive(true);
        }
    }
    #endregion
    #region External API
    /// <summary>
    /// Returns false only without authority; otherwise true whether or not the pile was Active and
    /// performed.
    /// </summary>
    public bool TryUseOutsideByTrigger(Player sender)
    {
        if (!HasAuthority)
        {
            return false;
        }

        if (State == TerminalState.Active)
        {
            Perform();
        }

        return true;
    }
    #endregion
}
