/*
 * Dark matter countdown terminal with two states, Virgin and Used. Entering Used on the authority
 * stores a start time and the whole seconds of _time, and notifies players in the subtitles area.
 * Each second after that, the count drops by one and is shown on every megaphone and as subtitles
 * to players in the area. At half time those players get a thought; at zero the terminal returns
 * to Virgin, enables the hall dark matter, sets the main door terminal to WaitForCleanup and
 * raises S8TimerIsEnded.
 */
using M4Lab;
using System.Collections.Generic;
using Transport;
using UnityEngine;
using KeyValueStorage;
using NetObjects;

namespace SideQuest8
{
    /// <summary>
    /// Данные Терминала Таймера ТМ
    /// </summary>
    public class DarkMatterTimeData : NewTerminalData
    {
        /// <summary>
        /// До следующего ПОЛНОГО ВРЕМЕННОГО ИНТЕРВАЛА
        /// </summary>
        public float Timer = -1;

        /// <summary>
        /// Количество Секунд,которые осталось до Деактивации ТМ
        /// </summary>
        public int SecondsLeft;

        public override NetDataType DataType => NetDataType.DarkMatterTerminal;


        /// <summary>
        /// Write order must match Deserialize: the base data, then Timer, then SecondsLeft.
        /// </summary>
        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Timer);
            writer.Write(SecondsLeft);
        }

        public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);

            Timer = reader.ReadSingle();
            SecondsLeft = reader.ReadInt32();
        }
    }


    public class TimerDM : NewTerminal<DarkMatterTimeData>
    {
        #region States

        /// <summary>
        /// Свободное состояние: ТМ не включен
        /// </summary>
        private class Virgin : NewTerminalState<TimerDM>
        {
            public Virgin(TimerDM terminal) : base(terminal)
            {
            }

            /// <summary>
            /// Idle state with no behaviour of its own; the countdown runs only in Used.
            /// </summary>
            public override string Id => "Virgin";
        }

        /// <summary>
        /// Использованное состояние: ТМ включены
        /// </summary>
        private class Used : NewTerminalState<TimerDM>
        {
            public Used(TimerDM terminal) : base(terminal)
            {
            }

            public override string Id => "Used";

            public override void AuthEnterState()
            {
                base.AuthEnterState();

                Data.Timer = Terminal.StartTimeout();
                // The cast drops the fraction, so a _time of 60.7 gives 60 seconds.
                Data.SecondsLeft = (int)Terminal._time;

                // Players found in m_SubtitlesArea with the Player layer mask receive the start
                // thought.
                var players = Terminal.m_SubtitlesArea.GetObjectsInArea<Player>(LayerMask.GetMask("Player"));


                foreach (var player in players)
                {
                    player.MindSystem.SendCommand(new ThinkCmdMsg()
                    {
                        ThinkId = "S8TimeStart",
                        Once = true,
                        WithSubs = false
                    });
                }

                SetDirty("TimerStarted");
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();

                foreach (M4LabMegafon megaphone in Terminal.m_Megafones)
                    megaphone.GetComponent<Sound>().LocalLoop(megaphone.gameObject, "signaling", 30.0f);
            }

            /// <summary>
            /// The megaphone loops are stopped on both the authority exit and the visual exit.
            /// </summary>
            public override void AuthExitState()
            {
                base.AuthExitState();

                foreach (M4LabMegafon megaphone in Terminal.m_Megafones)
                    megaphone.GetComponent<Sound>().LocalStop(megaphone.gameObject);
            }

            public override void VisualExitState()
            {
                base.VisualExitState();

                foreach (M4LabMegafon megaphone in Terminal.m_Megafones)
                    megaphone.GetComponent<Sound>().LocalStop(megaphone.gameObject);
            }

            /// <summary>
            /// Reapplies the signaling loop started in VisualEnterState.
            /// </summary>
            public override void UpdateVisualState()
            {
                base.UpdateVisualState();

                foreach (M4LabMegafon megaphone in Terminal.m_Megafones)
                    megaphone.GetComponent<Sound>().LocalLoop(megaphone.gameObject, "signaling", 30.0f);
            }

            public override void OnUpdate()
            {
                base.OnUpdate();

                // Data.Timer works as a one-second tick. Each time AuthCheckTimeout returns true,
                // a new start time is taken and SecondsLeft drops by one.
                if(Terminal.AuthCheckTimeout(ref Data.Timer, 1))
                {
                    Data.Timer = Terminal.StartTimeout();
                    Data.SecondsLeft--;
                    SetDirty("TimerChanged");
                    // The area is queried again on each tick, so only players inside it at that
                    // moment get the subtitles and thoughts.
                    var players = Terminal.m_SubtitlesArea.GetObjectsInArea<Player>(LayerMask.GetMask("Player"));

                    foreach (var megaphone in Terminal.m_Megafones)
                    {
                        // Megaphone popups are shown wherever the players stand.
                        megaphone.ShowPopup(string.Format("{0} {1}...", "Dialog:S8DarkMatter:Timer".T(), Data.SecondsLeft), 1);
                    }

                    foreach (var player in players)
                    {
                        player.SendCommand(new ShowSubtitlesCmd() 
                        { 
                            Name = "Dialog:S1Prisoners:Speaker",
                            Text = string.Format("{0} {1}...", "Dialog:S8DarkMatter:Timer".T(), Data.SecondsLeft),
                            Time = 1
                        });
                    }

                    // Uses integer division: a _time of 60 fires the half-time thought at 30, and
                    // a _time of 45 fires it at 22.
                    if (Data.SecondsLeft == (int)Terminal._time / 2)
                    {
                        foreach (var player in players)
                        {
                            player.MindSystem.SendCommand(new ThinkCmdMsg()
                            {
                                ThinkId = "S8HalfTime",
                                Once = true,
                                WithSubs = false
                            });
                        }
                    }
                    else if(Data.SecondsLeft <= 0)
                    {
                        // Switching back to Virgin ends the countdown. The hall dark matter call
                        // is skipped when _hallDarkMatter is unassigned.
                        Terminal.AuthSetState(Terminal.VirginState);
                        Terminal._hallDarkMatter?.CmdSetState(Terminal._hallDarkMatter.EnabledState);
                        Terminal.m_MainDoorTerminal.CmdSetState(Terminal.m_MainDoorTerminal.WaitForCleanupState);

                        Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S8TimerIsEnded"));


                        foreach (var player in players)
                        {
                            player.MindSystem.SendCommand(new ThinkCmdMsg()
                            {
                                ThinkId = "S8TimeIsUp",
                                Once = true,
                                WithSubs = false
                            });
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Заголовок для полей Таймера
        /// </summary>
        [Header("Timer's fields")]
        [SerializeField]
        private float _time;
        /// <summary>
        /// Dark matter that is switched to its Enabled state when the countdown reaches zero; it
        /// may be left empty.
        /// </summary>
        [SerializeField]
        private DarkMatter _hallDarkMatter;

        /// <summary>
        /// Зона оповещения игрока о том,что он включил Таймер
        /// </summary>
        [SerializeField]
        private BoxCollider m_SubtitlesArea;

        /// <summary>
        /// Главный Терминал для Коридорных Дверей
        /// </summary>
        [SerializeField]
        private Q8MainDoorTerminal m_MainDoorTerminal;

        /// <summary>
        /// Megaphones that loop the signaling sound during Used and show the count each second.
        /// </summary>
        [SerializeField]
        private M4LabMegafon[] m_Megafones;

        /// <summary>
        /// Состояние НЕАКТИВНО: Таймер не активирован
        /// </summary>
        public INewTerminalState VirginState => GetStateById("Virgin");

        /// <summary>
        /// Состояние АКТИВИРОВАНО: Таймер активирован
        /// </summary>
        public INewTerminalState UsedState => GetStateById("Used");

        /// <summary>
        /// The state keys come from each state's Id and must match the strings used by VirginState
        /// and UsedState.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var virginState = new Virgin(this);
                var usedState = new Used(this);

                return new Dictionary<string, INewTerminalState>
                {
                    { virginState.Id, virginState },
                    { usedState.Id, usedState }
                };
            }
        }
    }
}
