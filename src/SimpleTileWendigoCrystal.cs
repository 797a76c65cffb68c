/*
 * Quest crystal terminal with three states: hidden before the quest, shown and takeable during it,
 * and hidden again afterwards. Completing the activating step moves it from BeforeQuest to
 * DuringQuest, whether the step was already done at initialization or completes later. Taking the
 * crystal switches it to AfterQuest and advances the quest by the first crystal not yet found. It
 * also gives the quest item and informs the player, and when a spawner is set, it sends that
 * spawner's wendigo away.
 */
using KeyValueStorage;
using NetObjects;
using UnityEngine;
using NewNetMsg;

public class SimpleTileWendigoCrystal : NewTerminal
{
	[Header("Crystal Fields")]
	[SerializeField] private GameObject m_CrystalMesh = null;

	[SerializeField, Header("Nullable settings")]
	[Tooltip("Can be null! Only for Crystal with Wendigo's spawn point")]
	private WendigoSpawner m_WendigoSpawner = null;

	/// <summary>
	/// Builds fresh state objects on each read, keyed by their Id, so the names used in the lookups
	/// below must match those Ids.
	/// </summary>
	protected override System.Collections.Generic.Dictionary<string, INewTerminalState> StatesRegisterCreator
    {
	    get
	    {
		    var beforeQuest = new BeforeQuest(this);
		    var duringQuest = new DuringQuest(this);
		    var afterQuest = new AfterQuest(this);

		    return new System.Collections.Generic.Dictionary<string, INewTerminalState>()
		    {
			    {beforeQuest.Id, beforeQuest},
			    {duringQuest.Id, duringQuest},
			    {afterQuest.Id, afterQuest}
		    };
	    }
    }

    public INewTerminalState DuringQuestState => GetStateById("DuringQuest");
    public INewTerminalState AfterQuestState => GetStateById("AfterQuest");
    public INewTerminalState BeforeQuestState => GetStateById("BeforeQuest");

    private const string QuestID = "S15Wendigo";
    private const string ActivatingStepID = "FightWendigo1";

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);

        // Only the authority changes the state, and only from BeforeQuest, so a crystal that was
        // already taken is not reset.
        if (Locator.QuestSystem.IsTaskCompleted(QuestID, ActivatingStepID))
        {
            if(State.IsEqual(BeforeQuestState) && HasAuthority)
                AuthSetState(DuringQuestState);
        }
        else
        {
            // Subscribes only while the step is still open, and the handler removes itself after
            // the matching step.
            Locator.QuestSystem.OnQuestStepComplete += OnQuestStepComplete;
        }
    }

    public override void OnUninit()
    {
        base.OnUninit();
        Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
    }

    private void OnQuestStepComplete(string questId, string stepId)
    {
        if (questId == QuestID && stepId == ActivatingStepID)
        {
            // Every peer unsubscribes after the match, but only the authority changes the state.
            if (HasAuthority && State.IsEqual(BeforeQuestState))
                AuthSetState(DuringQuestState);
            Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
        }
    }

    
    #region States

    /// <summary>
    /// Final state, where the mesh stays hidden on entry and on every visual update.
    /// </summary>
    private class AfterQuest : NewTerminalState<SimpleTileWendigoCrystal>
    {
        public AfterQuest(SimpleTileWendigoCrystal terminal) : base(terminal)
        {
        }

        public override string Id => "AfterQuest";

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.m_CrystalMesh.SetActive(false);
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();    
            Terminal.m_CrystalMesh.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the mesh on entry and on each visual update, and performs the pickup.
    /// </summary>
    private class DuringQuest : NewTerminalState<SimpleTileWendigoCrystal>
    {
        public DuringQuest(SimpleTileWendigoCrystal terminal) : base(terminal)
        {
        }

        public override string Id => "DuringQuest";

        public override void AuthPerformState(UID sender)
        {
            base.AuthPerformState(sender);
            
            // The interaction is ignored when the sender is not a known player.
            Player player = Terminal.Locator.ObjectCreator.Get<Player>(sender);
            if(player == null)
                return;
            
            Terminal.AuthSetState(Terminal.AfterQuestState);

            // For example, with FindCrystal1 complete and FindCrystal2 not, nextTask is 2, which
            // gives the event TakeCrystal2 and the thought Mind:1CrystalsLeft.
            int nextTask = LastTaskIncomplete();

            Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom($"TakeCrystal{nextTask}"));
            Terminal.Locator.QuestSystem.AddQuestItem(new Item("WendigoCrystal", 1));
            player.SendCommand(new ItemPickupedNotifyCmd()
            {
                Item = new Item("WendigoCrystal", 1)
            });

            if (Terminal.Sound != null)
                Terminal.Sound.CmdPlay("CrystalPickup", 10.0f);

            // Any other value, such as -1 when all three steps are complete, sends no thought.
            switch (nextTask)
            {
                case 1:
                    player.MindSystem.SendCommand(new Transport.ThinkCmdMsg { ThinkId = "Mind:2CrystalsLeft" });
                    break;
                case 2:
                    player.MindSystem.SendCommand(new Transport.ThinkCmdMsg { ThinkId = "Mind:1CrystalsLeft" });
                    break;
                case 3:
                    player.MindSystem.SendCommand(new Transport.ThinkCmdMsg {ThinkId = "Mind:ReturnWendigo"});
                    break;
            }

            // Only crystals placed with a wendigo spawner affect the wendigo.
            if (Terminal.m_WendigoSpawner == null)
                return;
            
            var wendigo = Terminal.Locator.ObjectCreator.Get<WendigoQuestBehaviour>(Terminal.m_WendigoSpawner.Wendigo);
            if(wendigo != null)
                wendigo.TeleportWendigoAway();
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.m_CrystalMesh.SetActive(true);
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.m_CrystalMesh.SetActive(true);
        }

        /// <summary>
        /// Returns the first i from 1 to 3 whose FindCrystal step is incomplete, or -1 when all
        /// three are complete.
        /// </summary>
        private int LastTaskIncomplete()
        {
            for (int i = 1; i <= 3; i++)
            {
                if (!Terminal.Locator.QuestSystem.IsTaskCompleted(QuestID, $"FindCrystal{i}"))
                    return i;
            }

            return -1;
        }
    }

    /// <summary>
    /// Initial state, with the mesh hidden until the activating step completes.
    /// </summary>
    private class BeforeQuest : NewTerminalState<SimpleTileWendigoCrystal>
    {
        public BeforeQuest(SimpleTileWendigoCrystal terminal) : base(terminal)
        {
        }

        public override string Id => "BeforeQuest";

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.m_CrystalMesh.SetActive(false);
        }

        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.m_CrystalMesh.SetActive(false);
        }
    }
    
    #endregion
}
