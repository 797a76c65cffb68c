/*
 * Drives a quest crystal through four terminal states that follow the progress of one quest.
 * States are built by `StatesRegisterCreator` and keyed by their `Id`. The typed state properties
 * look them up again by the same strings. On enable, the terminal catches up with quest steps that
 * were already completed. It also listens for step completions that arrive later. Only the
 * authority changes state. Each state sets the crystal mesh and usable collider for every client,
 * and the returning state consumes a quest item to finish.
 */
using System.Collections.Generic;
using NetObjects;
using UnityEngine;
using Transport;

public class ArenaWendigoCrystal : NewTerminal
{
    [Header("Crystal Fields")]
    [SerializeField]
    private GameObject m_CrystalMesh;
    
    [SerializeField]
    private ParticleSystem m_CrystalDisappearingParticles;

    [SerializeField]
    private Collider m_UsableCollider;

    /// <summary>
    /// Builds a fresh instance of each state bound to this terminal and keys it by its own `Id`, so
    /// duplicate ids would throw when the dictionary is filled.
    /// </summary>
    protected override Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> StatesRegisterCreator
    {
        get
        {
            var beforeQuest = new BeforeQuest(this);
            var afterWendigoQuest = new AfterWendigoFight(this);
            var returnCrystals = new ReturnCrystals(this);
            var afterQuest = new AfterQuest(this);
            
            return new Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState>
            {
                { beforeQuest.Id, beforeQuest },
                { afterWendigoQuest.Id, afterWendigoQuest },
                { returnCrystals.Id, returnCrystals },
                { afterQuest.Id, afterQuest }
            };
        }
    }

    /// <summary>
    /// These string lookups must stay identical to the `Id` overrides of the nested state classes,
    /// or `GetStateById` will not find the registered state.
    /// </summary>
    public NewTerminal<NewTerminalData>.INewTerminalState BeforeQuestState
    {
        get { return GetStateById("BeforeQuest"); }
    }
    
    public NewTerminal<NewTerminalData>.INewTerminalState AfterWendigoQuestState
    {
        get { return GetStateById("AfterWendigoFight"); }
    }
    
    public NewTerminal<NewTerminalData>.INewTerminalState ReturnCrystalsState
    {
        get { return GetStateById("ReturnCrystals"); }
    }
    
    public NewTerminal<NewTerminalData>.INewTerminalState AfterQuestState
    {
        get { return GetStateById("AfterQuest"); }
    }

    /// <summary>
    /// Quest and step ids compared against the quest system; `WendigoFightStep` unlocks the first
    /// transition and `FindCrystalStep` the second.
    /// </summary>
    private const string QuestID = "S15Wendigo";
    private const string WendigoFightStep = "FightWendigo1";
    private const string FindCrystalStep = "FindCrystal3";
    
    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);
        
        // The listener is only needed until the crystal step is done; `OnQuestStepComplete`
        // removes itself once that step arrives.
        if (!Locator.QuestSystem.IsTaskCompleted(QuestID, FindCrystalStep))
        {
            Locator.QuestSystem.OnQuestStepComplete += OnQuestStepComplete;
        }

        // Catch-up for steps completed before this object was enabled, for example after loading.
        // Each transition requires the state that precedes it, so a terminal already further along
        // is left alone.
        if (Locator.QuestSystem.IsTaskCompleted(QuestID, WendigoFightStep) && State.IsEqual(BeforeQuestState) && HasAuthority)
        {
            AuthSetState(AfterWendigoQuestState);
        }

        if (Locator.QuestSystem.IsTaskCompleted(QuestID, FindCrystalStep) && State.IsEqual(AfterWendigoQuestState) &&
            HasAuthority)
        {
            AuthSetState(ReturnCrystalsState);
        }
    }

    public override void OnUninit()
    {
        base.OnUninit();
        // Removing a handler that was never added, or was already removed in
        // `OnQuestStepComplete`, is a no-op for C# events.
        Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
    }

    private void OnQuestStepComplete(string questId, string stepId)
    {
        // Only the authority moves from `BeforeQuest`; other clients receive the state through the
        // terminal's own synchronisation.
        if (questId == QuestID && stepId == WendigoFightStep && HasAuthority && State.IsEqual(BeforeQuestState))
        {
            AuthSetState(AfterWendigoQuestState);
        }
        
        // The unsubscribe below runs on every peer once the crystal step completes, whether or not
        // this peer changed the state.
        if (questId == QuestID && stepId == FindCrystalStep)
        {
            if (HasAuthority && State.IsEqual(AfterWendigoQuestState))
            {
                AuthSetState(ReturnCrystalsState);
            }
            
            Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
        }
    }

    #region Wendigo Crystal States

    /// <summary>
    /// Initial state: the crystal is visible and cannot be used.
    /// </summary>
    private class BeforeQuest : NewTerminalState<ArenaWendigoCrystal>
    {
        public override string Id => "BeforeQuest";
        
        public BeforeQuest(ArenaWendigoCrystal terminal) : base(terminal)
        {
        }

        /// <summary>
        /// `VisualEnterState` and `UpdateVisualState` apply the same mesh and collider settings, so
        /// a client that joins late ends up with the same look as one that saw the transition.
        /// </summary>
        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.m_CrystalMesh.SetActive(true);
            Terminal.m_UsableCollider.enabled = false;
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            
            Terminal.m_CrystalMesh.SetActive(true);
            Terminal.m_UsableCollider.enabled = false;
        }
    }
    
    /// <summary>
    /// Entered after the fight step: the crystal vanishes and nearby players are prompted.
    /// </summary>
    private class AfterWendigoFight : NewTerminalState<ArenaWendigoCrystal>
    {
        public override string Id => "AfterWendigoFight";
        
        public AfterWendigoFight(ArenaWendigoCrystal terminal) : base(terminal)
        {
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            
            Terminal.m_CrystalMesh.SetActive(false);
            Terminal.m_UsableCollider.enabled = false;
            // Particles play only on entering the state, not in `UpdateVisualState`, so reapplying
            // the visuals does not replay the effect.
            Terminal.m_CrystalDisappearingParticles.Play();
        }
        
        public override void AuthEnterState()
        {
            base.AuthEnterState();   
            // Every collider within 8 units of the terminal that carries a `Player` component
            // receives the think command; colliders without one are skipped.
            foreach (var playerCollider in Physics.OverlapSphere(Terminal.transform.position, 8f))
            {
                var player = playerCollider.GetComponent<Player>();
                if (player != null)
                {
                    player.MindSystem.SendCommand(new ThinkCmdMsg()
                    {
                       ThinkId = "Mind:FindCrystals" 
                    });
                }
            }
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            
            Terminal.m_CrystalMesh.SetActive(false);
            Terminal.m_UsableCollider.enabled = false;
        }
    }

    /// <summary>
    /// Entered after the crystal step: the collider becomes usable so the item can be returned.
    /// </summary>
    private class ReturnCrystals : NewTerminalState<ArenaWendigoCrystal>
    {
        public override string Id => "ReturnCrystals";
        
        public ReturnCrystals(ArenaWendigoCrystal terminal) : base(terminal)
        {
        }

        public override void AuthPerformState(KeyValueStorage.UID sender)
        {
            base.AuthPerformState(sender);
            
            // The move to `AfterQuest` and the sound happen only if the quest item was actually
            // consumed. On failure the state stays unchanged and can be performed again.
            if (Terminal.Locator.QuestSystem.ConsumeQuestItem("WendigoCrystal"))
            {
                Terminal.AuthSetState(Terminal.AfterQuestState);
                if (Terminal.Sound != null)
                {
                    Terminal.Sound.CmdPlay("CrystalPut", 10, false, false);
                }
            }
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            
            Terminal.m_CrystalMesh.SetActive(false);
            // This is the only state that enables the usable collider.
            Terminal.m_UsableCollider.enabled = true;
            Terminal.m_CrystalDisappearingParticles.Play();
            if (Terminal.Sound != null)
            {
                Terminal.Sound.CmdPlay("CrystalDisappearing", 12, false, false);
            }
        }
        
        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            
            Terminal.m_CrystalMesh.SetActive(false);
            Terminal.m_UsableCollider.enabled = true;
        }
    }
    
    /// <summary>
    /// Final state: the crystal is shown again and can no longer be used.
    /// </summary>
    private class AfterQuest : NewTerminalState<ArenaWendigoCrystal>
    {
        public override string Id => "AfterQuest";
        
        public AfterQuest(ArenaWendigoCrystal terminal) : base(terminal)
        {
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            
            Terminal.m_CrystalMesh.SetActive(true);
            Terminal.m_UsableCollider.enabled = false;
        }
        
        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            
            Terminal.m_CrystalMesh.SetActive(true);
            Terminal.m_UsableCollider.enabled = false;
        }
    }

    #endregion
}
