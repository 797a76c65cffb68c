/*
 * Implements a one-shot switch terminal. When it is used while NonActive by a sender who has the
 * required item, it calls CmdActivate on its linked activatable terminals and then breaks itself.
 * A positive delay stores a scheduled time in ActivatorData, which is serialized so it replicates.
 * OnUpdate on the authority fires the activation once AuthCheckTimeout reports it due. The visual
 * side checks the same item rule to show a missing-item bubble, and OnValidate and the gizmos help
 * wire up the target lists in the editor.
 */
using System;
using System.Collections.Generic;
using NetObjects;

using UnityEngine;

public sealed class ActivatorData : TerminalData
{
    public override NetDataType DataType => NetDataType.Activator;

    /// <summary>
    /// Starts at -1. While an activation is pending it holds the StartTimeout result and is passed
    /// by ref to AuthCheckTimeout. It is written after the base fields, so Deserialize must read it
    /// in that same position.
    /// </summary>
    public float ActivationScheduled = -1f;

    public override void Serialize(Transport.NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.Write(ActivationScheduled);
    }

    public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        ActivationScheduled = reader.ReadSingle();
    }
}

public class Activator : Terminal<ActivatorData>
{
    [SerializeField, Header("Activator's fields")]
    private string _requiredItemID;

    [SerializeField]
    private List<MonoBehaviour> _shouldActivate;

    [SerializeField]
    private List<MonoBehaviour> _shouldDeactivate;

    [SerializeField]
    private string _soundID;

    [SerializeField]
    private float _timeToActivation;

    private const float _dialogLifeTime = 5f;

    private const float _dialogOffset = 1f;

    private float _lastActivationTimeoutEnd;

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Checks in this order: no requirement set, then a quest item via QuestSystem, then the
    /// sender's own inventory. A sender with no Player object or no inventory counts as lacking the
    /// item.
    /// </summary>
    private bool HasRequiredItem(KeyValueStorage.UID sender)
    {
        if (string.IsNullOrEmpty(_requiredItemID))
        {
            return true;
        }

        if (QuestSystem.GetInstance().CheckQuestItem(_requiredItemID))
        {
            return true;
        }

        Player player = Locator.ObjectCreator.Get<Player>(sender);
        if (player == null)
        {
            return false;
        }

        PlayerInventory inventory = player.Inventory;
        if (inventory == null)
        {
            return false;
        }

        return inventory.Contains(_requiredItemID);
    }

    protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
    {
        // Without the item, the base visual is skipped and a bubble names the missing item.
        // AuthPerformNonActive also does nothing beyond its base call in that case.
        if (!HasRequiredItem(sender))
        {
            LoopBubble("Dialog:Terminal:RequiresItem".T() + ("Item:" + _requiredItemID).T());
            return;
        }

        base.VisualPerformNonActive(sender);
    }

    protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
    {
        base.AuthPerformNonActive(sender);
        if (HasRequiredItem(sender))
        {
            // A positive delay defers activation to OnUpdate, and SetDirty makes the stored
            // schedule replicate. A zero or negative delay activates at once.
            if (_timeToActivation > 0f)
            {
                Data.ActivationScheduled = this.StartTimeout();
                SetDirty();
                return;
            }

            AuthDoActivate();
        }
    }

    protected override void VisualPerformBroken(KeyValueStorage.UID sender)
    {
        base.VisualPerformBroken(sender);
        if (!string.IsNullOrEmpty(_soundID))
        {
            Sound.CmdPlay(_soundID, 10f, false, false);
        }

        LoopBubbles(m_Broken);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // Only the authority polls, and only while NonActive. AuthDoActivate moves the terminal to
        // Broken, so a scheduled activation fires once.
        if (HasAuthority && State == TerminalState.NonActive && this.AuthCheckTimeout(ref Data.ActivationScheduled, _timeToActivation))
        {
            AuthDoActivate();
        }
    }

    /// <summary>
    /// Sends true to every _shouldActivate target and false to every _shouldDeactivate target, then
    /// sets this terminal Broken and performs it.
    /// </summary>
    private void AuthDoActivate()
    {
        foreach (MonoBehaviour toActivate in _shouldActivate)
        {
            (toActivate as IActivatableTerminal).CmdActivate(true);
        }

        foreach (MonoBehaviour toDeactivate in _shouldDeactivate)
        {
            (toDeactivate as IActivatableTerminal).CmdActivate(false);
        }

        AuthSetState(TerminalState.Broken);
        AuthPerform();
    }

    /// <summary>
    /// Editor validation. Each non-null entry is replaced by the IActivatableTerminal component on
    /// the same GameObject, so any component of a terminal object can be dragged in. Entries
    /// without one are logged and cleared to null.
    /// </summary>
    private void OnValidate()
    {

        Action<List<MonoBehaviour>> action = delegate (List<MonoBehaviour> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] != null)
                {
                    IActivatableTerminal component = list[i].GetComponent<IActivatableTerminal>();
                    if (component == null)
                    {
                        Debug.LogErrorFormat("{0} does not have a component implementing IActivatableTerminal", list[i]);
                        list[i] = null;
                    }
                    else
                    {
                        list[i] = component as MonoBehaviour;
                    }
                }
            }
        };
        action(_shouldActivate);
        action(_shouldDeactivate);
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
        // Green arrows point to targets that get activated; the red ones below point to targets
        // that get deactivated.
        foreach (MonoBehaviour toActivate in _shouldActivate)
        {
            if (toActivate != null)
            {
                DebugExtension.DrawArrow(base.transform.position, toActivate.transform.position - base.transform.position, Color.green, 0.3f);
            }
        }

        foreach (MonoBehaviour toDeactivate in _shouldDeactivate)
        {
            if (toDeactivate != null)
            {
                DebugExtension.DrawArrow(base.transform.position, toDeactivate.transform.position - base.transform.position, Color.red, 0.3f);
            }
        }
    }
}
