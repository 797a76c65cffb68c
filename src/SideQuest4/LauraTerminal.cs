/*
 * Runs Laura, a talking terminal whose current line, emotion and queue of timed lines live in
 * replicated Data. The authority schedules lines at absolute DayNightControl times, and OnUpdate
 * shows at most one due line per tick. AuthMessage stores that line, refreshes the emoji texture,
 * subtitles and bubble, and broadcasts a LauraSayCmd with a voice sound. Activation queues an
 * eight-line monolog and five step timers that lock and open doors, ending in NonActive. Incoming
 * commands clear or extend the queue, and whenever it runs empty a random filler line is queued
 * ten seconds ahead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace SideQuest4
{
    public partial class LauraTerminal : Terminal<LauraTerminalData>
    {
        [Header("This Terminal")]

        [Header("Emotions")]
        [SerializeField]
        private Texture m_NoEmoji;
        [SerializeField]
        private Texture m_EmotionSadness;
        [SerializeField]
        private Texture m_EmotionHappiness;
        [SerializeField]
        private Texture m_EmotionPleasure;
        [SerializeField]
        private Texture m_EmotionConcern;

        [Header("Doors")]
        [SerializeField]
        private LauraEntranceTerminal m_Entrance;
        [SerializeField]
        private Door m_Bedroom;
        [SerializeField]
        private Door m_Warehouse;
        [SerializeField]
        private Door m_Hallway;
        [SerializeField]
        private Door m_Recreation;

        [SerializeField]
        private SubtitlesArea subArea;

        private const string m_SoundIDLauraConcern = "LauraConcern";
        private const string m_SoundIDLauraHappiness = "LauraHappiness";
        private const string m_SoundIDLauraSadness = "LauraSadness";
        private const string m_SoundIDLauraPleasure = "LauraPleasure";

        private Renderer m_LauraRenderer;
        /// <summary>
        /// Holds the instanced emoji material found in Start. It stays null if no material matched,
        /// and UpdateVisualEmotion then logs an error on every refresh.
        /// </summary>
        private Material m_EmotionsMaterial;

        /// <summary>
        /// Maps an emotion to its voice sound ID. NoEmotion and any other value give null, so
        /// AuthMessage skips the LauraSayCmd broadcast and such lines are silent.
        /// </summary>
        private string GetEmotionSoundID(LauraEmotion p_Emotion)
        {
            switch (p_Emotion)
            {
                case LauraEmotion.Concern:    return m_SoundIDLauraConcern;
                case LauraEmotion.Happiness:  return m_SoundIDLauraHappiness;
                case LauraEmotion.Sadness:    return m_SoundIDLauraSadness;
                case LauraEmotion.Pleasure:   return m_SoundIDLauraPleasure;

                default: return null;
            }
        }

        #region Init/Unload

        protected override void Start()
        {
            base.Start();

            //-- setup emotions
            m_LauraRenderer = GetComponent<Renderer>();

            // Renderer.materials returns per-renderer instances whose names gain the " (Instance)"
            // suffix, so texture changes affect only this renderer. If several materials match,
            // the last one wins.
            foreach (var mat in m_LauraRenderer.materials)
            {
                if (mat.name == "emoji;) (Instance)")
                {
                    m_EmotionsMaterial = mat;
                }
            }
        }

        public override bool CanBeUsedBy(Player sender)
        {
            if (!base.CanBeUsedBy(sender))
            {
                return false;
            }

            // The terminal is usable only while all five first-monolog timeout fields are
            // negative. They are set by StartTimeout on activation and watched by AuthCheckTimeout
            // in OnUpdate.
            return            Data.FirstMonologStep3Timeout < 0
                && Data.FirstMonologStep6Timeout < 0
                && Data.FirstMonologStep7Timeout < 0
                && Data.FirstMonologStep8Timeout < 0
                && Data.FirstMonologStep9Timeout < 0;
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            // These seven handlers match the seven types subscribed in CreateInitialData; keep the
            // two lists in step.
            Identity.RegisterCommandHandler<BigGatesTerminalOpenedCmd>(ReceiveBigGatesTerminalOpenedCmd);
            Identity.RegisterCommandHandler<LauraSayTriggerCmd>(ReceiveLauraSayTriggerCmd);
            Identity.RegisterCommandHandler<LauraEnergyBlockCmd>(ReceiveLauraEnergyBlockEvent);
            Identity.RegisterCommandHandler<LauraDeactivateCmd>(ReceiveLauraDeactivateCmd);
            Identity.RegisterCommandHandler<LauraEntryTriggerCmd>(ReceiveLauraEntryTriggerCmd);
            Identity.RegisterCommandHandler<LauraTurretEmptyCmd>(ReceiveLauraTurretEmptyCmd);
            Identity.RegisterCommandHandler<LauraTurretTriggerCmd>(ReceiveLauraTurretTriggerCmd);
        }

        public override void CreateInitialData()
        {
            base.CreateInitialData();
            Subscribe(CustomMsgType.BigGatesTerminalOpenedCmd);
            Subscribe(CustomMsgType.LauraSayTriggerCmd);
            Subscribe(CustomMsgType.LauraEnergyBlockCmd);
            Subscribe(CustomMsgType.LauraDeactivateCmd);
            Subscribe(CustomMsgType.LauraEntryTriggerCmd);
            Subscribe(CustomMsgType.LauraTurretEmptyCmd);
            Subscribe(CustomMsgType.LauraTurretTriggerCmd);
        }
        #endregion
        #region Commands
        private void ReceiveLauraSayTriggerCmd(LauraSayTriggerCmd cmd)
        {
            var time = 0f;

            // Lines go out one m_LifeTime apart, starting now. For example, three lines with
            // m_LifeTime 4 fall due at +0, +4 and +8 s, appended after anything already queued.
            foreach (var message in cmd.Messages)
            {
                AuthScheduleMessage(time, message);
                time += m_LifeTime;
            }
        }

        private void ReceiveLauraEnergyBlockEvent(LauraEnergyBlockCmd cmd)
        {
            // The line is shown at once without touching the queue, so scheduled lines still
            // follow.
            AuthMessage(cmd.Message);
        }

        private void ReceiveLauraTurretEmptyCmd(LauraTurretEmptyCmd _)
        {
            // TurretsEmpty is set before the clear, because the clear queues a filler line and
            // this flag picks the post-empty pool for it.
            Data.TurretsEmpty = true;
            SetDirty();

            // Switches off every turret subscribed to this command.
            Broadcast(new LauraActivateTurretsCmd { Active = false });

            AuthClearMessageScheduled();
            AuthMessage(new LauraMessage("Dialog:S4Laura:LauraMessage26", LauraEmotion.NoEmotion));
        }

        private void ReceiveLauraDeactivateCmd(LauraDeactivateCmd _)
        {
            m_Entrance.CmdSetAfterQuest();
            AuthSetState(TerminalState.Error);
            AuthPerform();
        }

        private void ReceiveBigGatesTerminalOpenedCmd(BigGatesTerminalOpenedCmd _)
        {
            AuthClearMessageScheduled();
            AuthMessage(new LauraMessage("Dialog:S4Laura:LauraMessage24", LauraEmotion.NoEmotion));
        }

        private void ReceiveLauraTurretTriggerCmd(LauraTurretTriggerCmd _)
        {
            AuthClearMessageScheduled();
            AuthMessage(new LauraMessage("Dialog:S4Laura:LauraMessage25", LauraEmotion.NoEmotion));
            Broadcast(new LauraActivateTurretsCmd { Active = true });
        }

        private void ReceiveLauraEntryTriggerCmd(LauraEntryTriggerCmd _)
        {
            Broadcast(new LauraEmergencyCmd());
            // The state becomes Broken without a perform. The queue is not cleared, so these two
            // lines join whatever is pending.
            AuthSetState(TerminalState.Broken);
            AuthMessage(new LauraMessage("Dialog:S4Laura:LauraMessage9", LauraEmotion.Concern));

            AuthScheduleMessage(m_LifeTime, new LauraMessage("Dialog:S4Laura:LauraMessage10", LauraEmotion.Concern));
        }
        #endregion

        #region States & Scenario
        protected override void AuthPerformError(KeyValueStorage.UID sender)
        {
            base.AuthPerformError(sender);

            // Clearing leaves the queue empty, so exactly one filler line is queued here.
            AuthClearMessageScheduled();

            SetDirty();
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);

            //-- Speech Dialog
            {
                Player player = Locator.ObjectCreator.Get<Player>(sender);

                // The sender may not resolve to a Player; the speech is then skipped.
                if (player != null)
                {
                    player.MindSystem.Speech("S4LauraActivation", true);
                }
            }

            //-- First monolog
            {
                // Offset of the first line; each later line comes one m_LifeTime after it. With
                // m_LifeTime 4, the eight lines fall at 0.5, 4.5 and so on up to 28.5 s.
                float scheduleStart = 0.5f;
                var emotions = new[]
                {
                    LauraEmotion.Happiness,

                    LauraEmotion.Concern,
                    LauraEmotion.Concern,

                    LauraEmotion.Pleasure,
                    LauraEmotion.Pleasure,
                    LauraEmotion.Happiness,

                    LauraEmotion.Concern,
                    LauraEmotion.Concern
                };

                // The lines shown are LauraMessage1 through LauraMessage8, taking their emotions
                // from indices 0 to 7.
                for (var i = 0; i < emotions.Length; i++)
                {
                    AuthScheduleMessage(scheduleStart, new LauraMessage($"Dialog:S4Laura:LauraMessage{i + 1}", emotions[i]));
                    scheduleStart += m_LifeTime;
                }

                // All five step timers start together, and OnUpdate fires each one after its own
                // multiple of m_LifeTime.
                Data.FirstMonologStep3Timeout = StartTimeout();
                Data.FirstMonologStep6Timeout = StartTimeout();
                Data.FirstMonologStep7Timeout = StartTimeout();
                Data.FirstMonologStep8Timeout = StartTimeout();
                Data.FirstMonologStep9Timeout = StartTimeout();
            }
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);

            LoopBubbles(new[] { "Simple:3Dots" });
        }
        #endregion

        #region Methods
        /// <summary>
        /// OnUpdate calls the step methods in threshold order: step 3 at 2 lifetimes, then steps 6
        /// to 9 at 5 to 8 lifetimes.
        /// </summary>
        private void AuthFirstMonologStep3()
        {
            m_Entrance.CmdSetOnesideLocked();
        }

        private void AuthFirstMonologStep6()
        {
            m_Bedroom.SendSetStateCmd(TerminalState.Error);
            // Doors are put into Error and performed with UID.Invalid, since no player drives
            // these steps.
            m_Bedroom.Perform(KeyValueStorage.UID.Invalid);
        }

        private void AuthFirstMonologStep7()
        {
            m_Warehouse.SendSetStateCmd(TerminalState.Error);
            m_Warehouse.Perform(KeyValueStorage.UID.Invalid);
        }

        private void AuthFirstMonologStep8()
        {
            m_Recreation.SendSetStateCmd(TerminalState.Error);
            m_Recreation.Perform(KeyValueStorage.UID.Invalid);
        }

        private void AuthFirstMonologStep9()
        {
            m_Hallway.SendSetStateCmd(TerminalState.Error);
            m_Hallway.Perform(KeyValueStorage.UID.Invalid);

            QuestSystem.GetInstance().NotifyEvent(TaskDependency.DependencyType.MouseAction, "S4LauraTerminalClick");

            // On this last step the terminal goes NonActive without a further perform.
            AuthSetState(TerminalState.NonActive);
        }
        #endregion

        #region Unity
        public override void OnUpdate()
        {
            base.OnUpdate();

            // Everything below changes replicated Data, so only the authority runs it.
            if (HasAuthority == false)
            {
                return;
            }

            // The thresholds use the same m_LifeTime step as the monolog, so step N's multiple
            // equals the slot index of LauraMessageN. Step 9 uses 8, one slot past the last line.
            if (AuthCheckTimeout(ref Data.FirstMonologStep3Timeout, m_LifeTime * 2))
            {
                AuthFirstMonologStep3();
            }

            if (AuthCheckTimeout(ref Data.FirstMonologStep6Timeout, m_LifeTime * 5))
            {
                AuthFirstMonologStep6();
            }

            if (AuthCheckTimeout(ref Data.FirstMonologStep7Timeout, m_LifeTime * 6))
            {
                AuthFirstMonologStep7();
            }

            if (AuthCheckTimeout(ref Data.FirstMonologStep8Timeout, m_LifeTime * 7))
            {
                AuthFirstMonologStep8();
            }

            if (AuthCheckTimeout(ref Data.FirstMonologStep9Timeout, m_LifeTime * 8))
            {
                AuthFirstMonologStep9();
            }


            // Takes the first due entry in list order, not necessarily the earliest. Only one line
            // is shown per update, so several due lines go out on successive updates.
            LauraMessageScheduled message = Data.ScheduledMessages.FirstOrDefault(m => m.ScheduledStart <= Locator.ObjectCreator.DayNightControl.Time);
            if (message != null)
            {
                Data.ScheduledMessages.Remove(message);
                SetDirty();
                AuthMessage(message);
                // When a line leaves the queue empty, a filler is queued ten seconds ahead. Each
                // filler does the same once shown, so Laura keeps talking at ten-second gaps.
                AuthTryScheduleRandomMessage();
            }
        }

        private void AuthScheduleMessage(float inTime, LauraMessage message)
        {
            // Stores an absolute due time: DayNightControl.Time plus the delay. For example, time
            // 100 and a delay of 4 gives 104. The entry is kept in Data and marked dirty.
            Data.ScheduledMessages.Add(new LauraMessageScheduled(
                Locator.ObjectCreator.DayNightControl.Time + inTime,
                message));

            SetDirty();
        }

        private void AuthClearMessageScheduled()
        {
            Data.ScheduledMessages.Clear();
            AuthTryScheduleRandomMessage();
            SetDirty();
        }

        private void AuthTryScheduleRandomMessage()
        {
            string[] randomMessagesPreEmpty =
            {
                "Dialog:S4Laura:LauraMessage11",
                "Dialog:S4Laura:LauraMessage12",
                "Dialog:S4Laura:LauraMessage13",
                "Dialog:S4Laura:LauraMessage14",
                "Dialog:S4Laura:LauraMessage15",
                "Dialog:S4Laura:LauraMessage16",
                "Dialog:S4Laura:LauraMessage17"
            };

            string[] randomMessagesPostEmpty =
            {
                "Dialog:S4Laura:LauraMessage27",
                "Dialog:S4Laura:LauraMessage28",
                "Dialog:S4Laura:LauraMessage29",
                "Dialog:S4Laura:LauraMessage30"
            };

            // Only an empty queue is filled. TurretsEmpty chooses the pool, and the filler always
            // carries Concern. The int Random.Range excludes the top, so the index is 0 to 6
            // before the turrets empty and 0 to 3 after.
            if (Data.ScheduledMessages.Any() == false)
            {
                var randomMessages = Data.TurretsEmpty ? randomMessagesPostEmpty : randomMessagesPreEmpty;
                AuthScheduleMessage(10f, new LauraMessage(randomMessages[UnityEngine.Random.Range(0, randomMessages.Length)], LauraEmotion.Concern));
            }

            SetDirty();
        }

        private void AuthMessage(LauraMessage p_Message)
        {
            Data.CurrentMessage = p_Message;
            SetDirty();

            // Visuals refresh locally here; PostDeserialize runs the same refresh when Data is
            // deserialized.
            UpdateVisualEmotion();

            var soundID = GetEmotionSoundID(p_Message.Emotion);
            if (string.IsNullOrEmpty(soundID) == false)
            {
                Broadcast(new LauraSayCmd{ MessageID = p_Message.Message, SoundID = soundID } );
            }
        }

        protected override void PostDeserialize()
        {
            base.PostDeserialize();
            UpdateVisualEmotion();
        }

        private void UpdateVisualEmotion()
        {
            if (m_EmotionsMaterial != null)
            {
                // Emotion values not listed in this switch leave the current texture in place.
                switch (Data.CurrentMessage.Emotion)
                {
                    case LauraEmotion.Concern:
                        m_EmotionsMaterial.mainTexture = m_EmotionConcern;
                        break;

                    case LauraEmotion.Happiness:
                        m_EmotionsMaterial.mainTexture = m_EmotionHappiness;
                        break;

                    case LauraEmotion.Sadness:
                        m_EmotionsMaterial.mainTexture = m_EmotionSadness;
                        break;

                    case LauraEmotion.Pleasure:
                        m_EmotionsMaterial.mainTexture = m_EmotionPleasure;
                        break;

                    case LauraEmotion.NoEmotion:
                        m_EmotionsMaterial.mainTexture = m_NoEmoji;
                        break;
                }
            }
            else
            {
                Debug.LogError("CANNOT FIND EMOJI-MATERIAL IN LAURA");
            }

            // Subtitles go only to a local player inside subArea and last one m_LifeTime.
            if (subArea.LocalPlayer != null)
            {
                subArea.LocalPlayer.SendCommand(new ShowSubtitlesCmd
                {
                    Name = "Dialog:S4Laura:Laura",
                    Text = Data.CurrentMessage.Message,
                    Time = m_LifeTime
                });
            }

            // The world bubble loops the current line's text.
            LoopBubbles(new[] { Data.CurrentMessage.Message });
        }
        #endregion
    }
}
