/*
 * Runs one named action on its actor as a status effect. PerformStart switches on the action
 * string and calls the matching actor, player or camera method, and Done turns back only the
 * on/off actions. The action string is the whole state: it is read from the "action" parameter or
 * from the network stream, and Serialize writes it back. Two such effects merge when their action
 * strings are equal.
 */
using System.Collections.Generic;
using Transport;
using UnityEngine;
using BrandNewUI;

public class ActionEffect : EffectBehaviour
{
    private readonly string m_Action;

    public ActionEffect(Dictionary<string, string> param, float duration) : base(param, duration)
    {
        // The "action" key must be present, because the dictionary indexer throws when it is
        // missing.
        m_Action = param["action"];
    }

    public ActionEffect(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) : base(reader, formatVersion)
    {
        m_Action = reader.ReadString();
    }

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        // Written after the base data, in the same position where the reader constructor reads it.
        writer.Write(m_Action);
    }

    protected override bool DoTryMerge(EffectBehaviour other)
    {
        var effect = (other as ActionEffect);

        return m_Action == effect.m_Action;
    }

    protected override void PerformStart()
    {
        // Unknown action names fall through and do nothing. Cases that need a Player are skipped
        // for any other actor.
        switch (m_Action)
        {
            case "Stun":
                // Stun is the only case that passes the effect duration on to the actor.
                m_Actor.AuthStun(m_Duration);
                break;
            case "Flashlight":
                m_Actor.AuthSetFlashLightEnabled(true);
                break;
            case "Illuminate":
                m_Actor.AuthSetCaveDiamondEnabled(true);
                break;
            case "ShinyShard":
                if (m_Actor is Player)
                {
                    (m_Actor as Player).AuthSetShinyShardEnabled(true);
                }
                break;
            case "RedVignette":
                CameraMovement.instance.GlobalVignetteActive = true;
                break;
            case "Teleporter":
                if (m_Actor is Player)
                {
                    (m_Actor as Player).UseRepairKit(RepairKitType.Teleporter);
                }
                break;
            case "RepairWeapon":
                if (m_Actor is Player)
                {
                    (m_Actor as Player).UseRepairKit(RepairKitType.RepairWeapon);
                }
                break;
            case "RepairAll":
                if (m_Actor is Player)
                {
                    (m_Actor as Player).UseRepairKit(RepairKitType.RepairAll);
                }
                break;
            case "Drunk":
                CameraMovement.instance.GetComponent<DrunkEffect>().enabled = true;
                break;
            case "ActivateHeater":
                // The heater is started as a separate "HeaterAura" effect, which then runs on its
                // own lifetime.
                if (m_Actor is Player)
                {
                    (m_Actor as Player).CmdAddEffect("HeaterAura", false);
                }
                break;
        }
    }

    protected override bool PerformUpdate(float deltaTime)
    {
        // There is no per-tick work; every tick returns false.
        return false;
    }
    
    public override void Done()
    {
        // Only Flashlight, Illuminate, ShinyShard and RedVignette are switched off here. Stun,
        // Drunk, the repair kits and ActivateHeater are not undone by this method.
        switch (m_Action)
        {
            case "Flashlight":
                m_Actor.AuthSetFlashLightEnabled(false);
                break;
            case "Illuminate":
                m_Actor.AuthSetCaveDiamondEnabled(false);
                break;
            case "ShinyShard":
                if (m_Actor is Player)
                {
                    (m_Actor as Player).AuthSetShinyShardEnabled(false);
                }
                break;
            case "RedVignette":
                CameraMovement.instance.GlobalVignetteActive = false;
                break;
        }

        // Base Done runs after the action has been reversed.
        base.Done();
    }
}
