/*
 * Makes a creature present only at night. AIPhantomData syncs one Active flag through a single
 * bool wrapper. On the authority, a periodic updater running every 0.5 seconds sets Active from
 * the day/night phase. When it deactivates, it also stops the creature's sound and clears its
 * auras. Every peer applies the flag to the model object and the Creature through ActiveUpdate,
 * which also runs after deserialization. A received generator-light-on command removes the object.
 */
using NetObjects;
using System.Collections.Generic;
using Transport;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class AIPhantomData : NetDataAuto
{
    public bool Active;

    public override NetDataType DataType
    {
        get { return NetDataType.AIPhantom; }
    }

    private readonly List<IWrapper> m_Wrappers;

    protected override List<IWrapper> GetWrappers()
    {
        return m_Wrappers;
    }

    public AIPhantomData()
    {
        m_Wrappers = new List<IWrapper>
        {
            new BoolWrapper(a => Active = a, () => Active, "Active")
        };
    }
}

public class AIPhantom : NetBehaviour<AIPhantomData>
{
    [FormerlySerializedAs("model")]
    [SerializeField]
    private GameObject m_Model;

    private PeriodicUpdater m_Updater;
    private Creature m_Creature;
    /// <summary>
    /// The last state applied to the model and creature, so ActiveUpdate toggles them only on a
    /// change; it starts true, so the first update acts only when Data.Active is false.
    /// </summary>
    private bool m_LocalActive;

    private void ActiveUpdate()
    {
        if (Data.Active != m_LocalActive)
        {
            m_LocalActive = Data.Active;
            m_Model.SetActive(Data.Active);
            m_Creature.enabled = Data.Active;
        }
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        Subscribe(CustomMsgType.GeneratorLightOnCmd);
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // Pairs with the message subscription made in CreateInitialData.
        Identity.RegisterCommandHandler<GeneratorLightOnCmd>(ReceiveGeneratorLightOnCmd);
        m_LocalActive = true;
        m_Updater = new PeriodicUpdater(() =>
        {
            if (HasAuthority)
            {
                var active = Locator.DayNightControl.CurrentPhase == DayPhase.Night;
                if (Data.Active != active)
                {
                    Data.Active = active;
                    SetDirty();
                    if(m_Creature.Sound != null && !Data.Active)
                    {
                        m_Creature.Sound.CmdStop();
                    }
                    if(!Data.Active)
                    {
                        m_Creature.CmdClearAuras();
                    }
                }
            }
            ActiveUpdate();
        }, 0.5f);
    }

    private void ReceiveGeneratorLightOnCmd(GeneratorLightOnCmd a)
    {
        Remove();
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        ActiveUpdate();
    }

    private void OnEnable()
    {
        // Gives the updater and ActiveUpdate their Creature reference, and resets auras on every
        // enable.
        m_Creature = GetComponent<Creature>();
        GetComponent<AuraHolder>().AuthResetAuras();
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        // m_Updater is created in OnInit, so this relies on OnInit having run first.
        m_Updater.Update();
    }
}
