/*
 * Runs a ghoul NPC terminal with two states. In OnInit, the authority queues sentinel dialog and
 * starts the shared Data.Timer; the dialog set depends on whether the S11TheDoor quest is
 * completed. Monologue waits on that timer, then switches to NearDeath. NearDeath restarts the
 * timer, sends a one-time thought to players in the subtitles zone, and waits for either a hit
 * from an AttackTrigger or a 65 timeout. Both routes call AuthPerform; NearDeath's
 * AuthPerformState then plays the hit sound, schedules removal and sinks the body, while its
 * visual side calls Active(false) on the Ragdoll after 3 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Transport;
using UnityEngine;


namespace NetObjects
{
    public class GhoulmannTerminal : NewTerminal<GhoulmannTerminalData>
    {
        /// <summary>
        /// The area of this sphere, filtered to the Player layer, decides which players get
        /// subtitles and the NearDeath thought.
        /// </summary>
        [SerializeField] private SphereCollider m_SubtitlesZone;

        [SerializeField] private string m_GhoulNameLocalizationKey;

        /// <summary>
        /// Holds the running dialog coroutine so a new CmdSayWithDelay call can stop the old one.
        /// </summary>
        private Coroutine m_SpeakingRoutine;

        private INewTerminalState MonologueState => GetStateById(Monologue.ID);

        private INewTerminalState NearDeathState => GetStateById(NearDeath.ID);

        /// <summary>
        /// Each read builds a new instance of each state, keyed by Id; ToDictionary throws if two
        /// states share an Id.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator => new INewTerminalState[]
        {
            new Monologue(this),
            new NearDeath(this),
        }.ToDictionary(i => i.Id);

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            // Only the authority queues dialog and starts the timer that the Monologue timeout
            // later reads.
            if (!HasAuthority)
                return;

            // sentinel talking
            bool afterDoor = Locator.QuestSystem.GetQuestById("S11TheDoor")?.QuestState == CompletionState.Completed;
            if (afterDoor)
            {
                // Example: with the quest completed, four 2-second phrases follow a 3.5-second
                // delay, so the last starts at 3.5 + 3 × 2 = 9.5 seconds and ends at 11.5.
                CmdSayWithDelay(3.5f,
                    new Phrase("Dialog:M3ComplexEntrance:Sentinel_Dialog1", 2),
                    new Phrase("Dialog:M3ComplexEntrance:Sentinel_Dialog2", 2),
                    new Phrase("Dialog:M3ComplexEntrance:Sentinel_Dialog3", 2),
                    new Phrase("Dialog:M3ComplexEntrance:Sentinel_Dialog4", 2));
            }
            else
            {
                CmdSayWithDelay(3.5f,
                    new Phrase("Dialog:M3ComplexEntrance:Sentinel_Dialog5", 2),
                    new Phrase("Dialog:M3ComplexEntrance:Sentinel_Dialog6", 2),
                    new Phrase("Dialog:M3ComplexEntrance:Sentinel_Dialog7", 2));
            }

            // timer
            Data.Timer = StartTimeout();
        }

        /// <summary>
        /// A hit counts only on the authority, only while in NearDeath, and only from a collider
        /// that carries an AttackTrigger; it calls the same AuthPerform as the NearDeath timeout.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (HasAuthority && State.IsEqual(NearDeathState) && other.GetComponent<AttackTrigger>() != null)
                AuthPerform();
        }

        private void CmdSayWithDelay(float delay, params Phrase[] phrases)
        {
            // Stopping the previous routine means a second call drops any unplayed phrases of the
            // first instead of interleaving the two sequences.
            if (m_SpeakingRoutine != null)
                StopCoroutine(m_SpeakingRoutine);
            
            m_SpeakingRoutine = StartCoroutine(CmdSayRoutine(delay, phrases));
        }

        private IEnumerator CmdSayRoutine(float delay, params Phrase[] phrases)
        {
            yield return new WaitForSeconds(delay);

            // Each phrase is shown as a popup and as subtitles to the players inside the sphere at
            // that moment, then waits its own LifeTime, so a player who enters mid-sequence only
            // gets the later lines.
            foreach (Phrase phrase in phrases)
            {
                ShowPopupViaRpc(phrase.Text, phrase.LifeTime);

                // The mask is a single bit for the Player layer.
                foreach (Player player in VaporTransformator.GetObjectsInArea<Player>(m_SubtitlesZone, 1 << LayerMask.NameToLayer("Player")))
                {
                    player.SendCommand(new ShowSubtitlesCmd()
                    {
                        Name = m_GhoulNameLocalizationKey, 
                        Text = phrase.Text, 
                        Time = phrase.LifeTime
                    });
                }

                yield return new WaitForSeconds(phrase.LifeTime);
            }
        }
        
        /// <summary>
        /// Pairs a dialog key with how long it stays up; the constructor uses a LifeTime of 1.5
        /// when none is given.
        /// </summary>
        public struct Phrase
        {
            public string Text;
            public float LifeTime;

            public Phrase(string text, float lifeTime = 1.5f)
            {
                Text = text;
                LifeTime = lifeTime;
            }
        }


        public class Monologue : NewTerminalState<GhoulmannTerminal>
        {
            public const string ID = "Monologue";

            public override string Id => ID;

            public Monologue(GhoulmannTerminal terminal) : base(terminal)
            {
            }

            public override void OnUpdate()
            {
                base.OnUpdate();

                // Moves to NearDeath once the timeout check on the timer started in OnInit passes
                // 8.
                if (HasAuthority && Terminal.AuthCheckTimeout(ref Data.Timer, 8))
                    Terminal.AuthSetState(Terminal.NearDeathState);
            }
        }

        public class NearDeath : NewTerminalState<GhoulmannTerminal>
        {
            public const string ID = "NearDeath";
            
            public override string Id => ID;

            /// <summary>
            /// Set on the first perform and never cleared, so the death sequence runs at most once
            /// for this state object, even if both the hit and the 65 timeout fire.
            /// </summary>
            private bool m_Flag = false;
            
            public NearDeath(GhoulmannTerminal terminal) : base(terminal) { }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                
                // timer
                Data.Timer = Terminal.StartTimeout();
                
                foreach (Player player in Terminal.m_SubtitlesZone.GetObjectsInArea<Player>(LayerMask.GetMask("Player")))
                {
                    player.SendCommand(new ThinkCmdMsg()
                    {
                        ThinkId = "Mind:Vapor:GabrielDead", 
                        Once = true
                    });
                }
            }

            public override void OnUpdate()
            {
                base.OnUpdate();

                // If no attack arrives, the timeout performs the death itself.
                if (HasAuthority && Terminal.AuthCheckTimeout(ref Data.Timer, 65))
                    Terminal.AuthPerform();
            }

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                if (m_Flag)
                    return;
                m_Flag = true;
                
                base.AuthPerformState(sender);
                
                Terminal.Sound.CmdPlay("ghoulHit", 10, true);
                // The 13 here equals the 3-second wait plus the roughly 10-second sink in
                // AuthDeath.
                Terminal.Identity.Remove(13f);

                Terminal.StartCoroutine(AuthDeath());
            }

            public override void VisualPerformState(KeyValueStorage.UID sender)
            {
                base.VisualPerformState(sender);
                
                Terminal.StartCoroutine(VisualDeath());
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
            }


            /// <summary>
            /// Waits 3 seconds, then lowers the terminal from its starting height by count, which
            /// grows by deltaTime / 5 each frame until it reaches 2. That is a 2-unit drop over
            /// about 10 seconds; at 60 fps each frame adds about 0.0033.
            /// </summary>
            private IEnumerator AuthDeath()
            {
                yield return new WaitForSeconds(3);
                
                float count = 0;
                float oldPosy = Terminal.transform.position.y;
                while (count < 2)
                {
                    Terminal.transform.position = new Vector3(Terminal.transform.position.x, oldPosy - count, Terminal.transform.position.z);
                    count += Time.deltaTime / 5;
                    yield return new WaitForEndOfFrame();
                }
            }

            private IEnumerator VisualDeath()
            {
                yield return new WaitForSeconds(3);
                Terminal.GetComponent<Ragdoll>().Active(false);
            }
        }
    }
}
