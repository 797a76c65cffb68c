/*
 * Polls the crystals and sends one custom quest event once every crystal is in its after-quest
 * state. An empty array passes the check at once.
 */
using NetObjects;
using Transport;
using UnityEngine;

public class ArenaWendigoCrystalController : NetBehaviourWithoutData
{
    [SerializeField] private string m_QuestTrigger = null;
    [SerializeField] private ArenaWendigoCrystal[] m_Crystals = null;

    private PeriodicUpdater m_CrystalChecker;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        m_CrystalChecker = new PeriodicUpdater(TryChangeQuestStep);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();

        m_CrystalChecker?.Update();
    }

    private void TryChangeQuestStep()
    {
        foreach (var c in m_Crystals)
        {
            if (!c.State.IsEqual(c.AfterQuestState))
                return;
        }

        Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom(m_QuestTrigger));

        // Dropping the checker turns the OnUpdate call into a no-op, so polling stops after the
        // event is sent.
        m_CrystalChecker = null;
    }
}
