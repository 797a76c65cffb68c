/*
 * Drives the final laboratory teleport. PreTeleport opens the teleporter window for whoever uses
 * the terminal. Entering ReadyToTeleport raises the M5ActivatedPortal quest event, stamps three
 * timers in TeleportTerminalData, switches at once to Teleporting and starts a two-step countdown.
 * In Teleporting, every copy plays the arch, core and generator effects in stages as the timers
 * expire, with fallback effects for inactive parts. At the last stage the authoritative copy picks
 * an arrival point from the ending id, moves to AfterTeleport and runs TeleportingToEnding, which
 * moves all players there behind a black screen; both coroutines run on a JobMaker created on
 * first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Transport;
using BrandNewUI;
using NewNetMsg;


namespace M4Lab
{
    /// <summary>
    /// Holds the three timer start values, written after the base data in the order first, second,
    /// third and read back in that same order.
    /// </summary>
    public class TeleportTerminalData : NewTerminalData
    {
        public override NetObjects.NetDataType DataType
        {
            get { return NetObjects.NetDataType.TeleportTerminalData; }
        }

        /// <summary>
        /// All three are stamped at the same moment; they differ only in the delay checked against
        /// them in Teleporting: 1, 2 and 2.5.
        /// </summary>
        public float FirstTimer;
        public float SecondTimer;
        public float ThirdTimer;


        public override void Serialize(NetworkWriter writer)
        {
            base.Serialize(writer);

            writer.Write(FirstTimer);
            writer.Write(SecondTimer);
            writer.Write(ThirdTimer);
        }

        public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
        {
            base.Deserialize(reader, formatVersion);

            FirstTimer = reader.ReadSingle();
            SecondTimer = reader.ReadSingle();
            ThirdTimer = reader.ReadSingle();
        }
    }

    public class TeleportTerminal : NewTerminal<TeleportTerminalData>
    {
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                var preTeleportState = new PreTeleport(this);
                var readyState = new ReadyToTeleport(this);
                var teleportingState = new Teleporting(this);
                var afterTeleportState = new AfterTeleport(this);
                var result = new Dictionary<string, INewTerminalState>
                {
                    { preTeleportState.Id, preTeleportState },
                    { readyState.Id, readyState },
                    { teleportingState.Id, teleportingState },
                    { afterTeleportState.Id, afterTeleportState },
                };

                return result;
            }
        }

        [SerializeField][Header("This")] private Animator portalArch;
        [SerializeField] private ParticleSystem archParts;
        [SerializeField] private ParticleSystem coreParts;
        /// <summary>
        /// Played instead of coreParts when the Crystal part is not active.
        /// </summary>
        [SerializeField] private ParticleSystem badCoreParts;
        [SerializeField] private ParticleSystem generatorParts;
        /// <summary>
        /// Played instead of generatorParts when the Generators part is not active.
        /// </summary>
        [SerializeField] private ParticleSystem badGeneratorParts;
        [SerializeField] private ParticleSystem teleportParts;
        /// <summary>
        /// One instance serves every one-second wait in both coroutines.
        /// </summary>
        private readonly WaitForSeconds m_OneSecAwaiter = new WaitForSeconds(1);

        private JobMaker m_Jober;
        /// <summary>
        /// Created on first access and reused, so both coroutines share the job maker owned as
        /// FinalTeleport.
        /// </summary>
        private JobMaker Jober
        {
            get
            {
                m_Jober = m_Jober ?? JobMaker.CreateJobMakerWithOwner("FinalTeleport");
                return m_Jober;
            }
        }

        public INewTerminalState PreTeleportState { get { return GetStateById("PreTeleport"); } }
        public INewTerminalState ReadyToTeleportState { get { return GetStateById("ReadyToTeleport"); } }
        public INewTerminalState TeleportingState { get { return GetStateById("Teleporting"); } }
        public INewTerminalState AfterTeleportState { get { return GetStateById("AfterTeleport"); } }


        /// <summary>
        /// Counts down from 2: the loop runs for 2 and then 1. Each time it puts the number into
        /// the [N] placeholder of the translated text, upper-cases it, shows it with time 1, beeps
        /// and waits one second, so it ends after about two seconds.
        /// </summary>
        private IEnumerator Timer()
        {
            int timer = 2;
            while (timer >= 1)
            {
                ShowPopupViaRpc(
                    StringExtention.T("Dialog:M3Final:StartTeleportation_text")
                        .Replace("[N]", timer.ToString()).ToUpper(),
                    1
                );
                Sound.CmdPlay("minibeep", 20f);
                yield return m_OneSecAwaiter;
                timer--;
            }
        }

        /// <summary>
        /// Timeline from start: teleporter effects for every player, three seconds, then the black
        /// screen, one second, then each player is force-resurrected, set to normal state and
        /// placed near pos. After one more second the black screen closes and the final teleport
        /// window opens.
        /// </summary>
        private IEnumerator TeleportingToEnding(Vector3 pos)
        {
            // The lab's tile goes once its players are at the ending: the lab's global system sends what follows.
            FinalLaboratorySystem system = Locator.FinalLaboratorySystem;
            foreach (var player in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
            {
                SendCommand(new PlayTeleporterFXCmd { Receiver = (uint)player.PlayerUID });
            }
            yield return m_OneSecAwaiter;
            yield return m_OneSecAwaiter;
            yield return m_OneSecAwaiter;

            foreach (var player in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
            {
                SendCommand(new OpenWindowCmd { WindowType = WindowType.BlackScreen, Receiver = (uint)player.PlayerUID });
            }

            yield return m_OneSecAwaiter;

            foreach (var player in Locator.ObjectCreator.DirectorReplica.PlayerInfos)
            {
                // Sent to every player, not only dead ones, with an invalid resurrector UID and
                // Force set.
                SendCommand(new ResurrectCmd
                {
                    Receiver = (uint)player.PlayerUID,
                    ResurrectorUID = KeyValueStorage.UID.Invalid,
                    IsAfterRevive = true,
                    Force = true
                });

                SendCommand(new NormalStateCmd { Receiver = (uint)player.PlayerUID });

                // The int overload of Random.Range excludes its upper bound, so each player's x
                // and z offsets are each one of -2, -1, 0 or 1.
                SendCommand(new SetTransformCmd
                {
                    Position = pos + new Vector3(UnityEngine.Random.Range(-2, 2), 0, UnityEngine.Random.Range(-2, 2)),
                    Rotation = Quaternion.identity,
                    Receiver = (uint)player.PlayerUID
                });
            }

            yield return m_OneSecAwaiter;

            foreach (var player in system.Locator.ObjectCreator.DirectorReplica.PlayerInfos)
            {
                system.SendCommand(new CloseWindowCmd { WindowType = WindowType.BlackScreen, Receiver = (uint)player.PlayerUID });
                system.SendCommand(new OpenWindowCmd { Receiver = (uint)player.PlayerUID, WindowType = WindowType.FinalTeleportWindow });
            }
        }

        private class PreTeleport : NewTerminalState<TeleportTerminal>
        {
            public PreTeleport(TeleportTerminal terminal) : base(terminal)
            {
            }

            public override string Id
            {
                get
                {
                    return "PreTeleport";
                }
            }

            /// <summary>
            /// Opens the teleporter window only for the user, with this terminal's UID as the
            /// window owner; the state does not change here.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.SendCommand(new OpenWindowCmd
                {
                    Receiver = (uint)sender,
                    WindowOwner = Terminal.UID,
                    WindowType = WindowType.LaboratoryTeleporterWindow
                });
            }
        }

        private class ReadyToTeleport : NewTerminalState<TeleportTerminal>
        {
            public ReadyToTeleport(TeleportTerminal terminal) : base(terminal)
            {
            }

            public override string Id
            {
                get
                {
                    return "ReadyToTeleport";
                }
            }

            /// <summary>
            /// ReadyToTeleport is only passed through: it stamps the timers, switches straight to
            /// Teleporting and starts the countdown, so the Teleporting timers and the countdown
            /// begin together.
            /// </summary>
            public override void AuthEnterState()
            {
                base.AuthEnterState();
                Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M5ActivatedPortal"));
                Data.FirstTimer = Terminal.StartTimeout();
                Data.SecondTimer = Terminal.StartTimeout();
                Data.ThirdTimer = Terminal.StartTimeout();
                SetDirty("Timer");
                Terminal.AuthSetState(Terminal.TeleportingState);
                Terminal.Jober.StartCoroutine(Terminal.Timer());
            }
        }

        private class Teleporting : NewTerminalState<TeleportTerminal>
        {
            public Teleporting(TeleportTerminal terminal) : base(terminal)
            {
            }

            public override string Id
            {
                get
                {
                    return "Teleporting";
                }
            }


            /// <summary>
            /// Runs on every copy and only the final stage checks authority, so the effects and
            /// sounds play locally on all copies.
            /// </summary>
            public override void OnUpdate()
            {
                base.OnUpdate();

                if (Terminal.LocalCheckTimeout(ref Data.FirstTimer, 1f))
                {
                    Terminal.portalArch.SetTrigger("Start");
                    Terminal.Sound.LocalPlay(Terminal.portalArch.gameObject, "teleport_rotator", 20);
                    Terminal.Sound.LocalPlay(Terminal.archParts.gameObject, "teleport_electrocity", 20);
                    Terminal.archParts.Play();

                    Terminal.Sound.LocalLoop(Terminal.coreParts.gameObject, "teleport_pulse", 40);

                    // Only Crystal and Generators pick effects here; the Electronics part is not
                    // consulted.
                    if (Locator.FinalLaboratorySystem.IsTeleportPartActive(TeleportPart.Crystal))
                        Terminal.coreParts.Play();
                    else
                        Terminal.badCoreParts.Play();

                    if (Locator.FinalLaboratorySystem.IsTeleportPartActive(TeleportPart.Generators))
                        Terminal.generatorParts.Play();
                    else
                        Terminal.badGeneratorParts.Play();
                }

                if (Terminal.LocalCheckTimeout(ref Data.SecondTimer, 2))
                {
                    Terminal.teleportParts.Play();
                    Terminal.Sound.LocalPlay(Terminal.teleportParts.gameObject, "teleport_boom", 40);
                }

                // At delay 2.5, the core sound and the core, generator and arch particles stop on
                // every copy before the authority check.
                if (Terminal.LocalCheckTimeout(ref Data.ThirdTimer, 2.5f))
                {
                    Terminal.Sound.LocalStop(Terminal.coreParts.gameObject);
                    Terminal.coreParts.Stop();
                    Terminal.generatorParts.Stop();
                    Terminal.archParts.Stop();

                    if (!HasAuthority)
                        return;

                    // EndingID 1 to 4 picks a tile with its own offset; for example, 2 gives the
                    // Ending-2 tile plus (2, 10, -15). Any other value leaves pos at Vector3.zero.
                    Vector3 pos = Vector3.zero;
                    switch (Locator.FinalLaboratorySystem.EndingID)
                    {
                        case 1:
                            pos = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("Ending-1"));
                            break;
                        case 2:
                            pos = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("Ending-2"));
                            pos.x += 2f;
                            pos.y += 10f;
                            pos.z -= 15f;
                            break;
                        case 3:
                            pos = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("Ending-3"));
                            pos.y += 12f;
                            pos.z += 10f;
                            break;
                        case 4:
                            pos = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("Ending-4"));
                            break;
                    }

                    // The state leaves Teleporting before the coroutine starts, so this branch is
                    // not entered again from this state.
                    Terminal.AuthSetState(Terminal.AfterTeleportState);
                    Terminal.Jober.StartCoroutine(Terminal.TeleportingToEnding(pos));
                }
            }
        }

        /// <summary>
        /// Has no overrides, so using the terminal afterwards does only what the base state does.
        /// </summary>
        private class AfterTeleport : NewTerminalState<TeleportTerminal>
        {
            public AfterTeleport(TeleportTerminal terminal) : base(terminal)
            {
            }

            public override string Id
            {
                get
                {
                    return "AfterTeleport";
                }
            }
        }
    }
}
