/*
 * A teleport terminal. Activating it on the authority peer stores a timestamp in
 * TeleportTerminalData. After TELEPORT_DELAY seconds, OnUpdate moves every player in the linked
 * TeleportCollider to a point on the SideQuest-11-2 tile behind a black screen, or shuts the
 * particles off when nobody is inside. A TeleportTimeout of -1 means no teleport is in progress.
 * Once S11TheDoor is completed, which is checked when authority is gained and on each quest state
 * change, the terminal is closed by clearing the timeout and setting Error.
 */
using System.Linq;
using UnityEngine;
using NewNetMsg;

namespace SideQuest11
{
    public class TeleportTerminal : Terminal<TeleportTerminalData>
    {
        private const float TELEPORT_DELAY = 3;
        private const string THE_DOOR_QUEST_ID = "S11TheDoor";

        [SerializeField]
        [Header("this")]
	    private ParticleSystem parts;
	    [SerializeField]
        private ParticleSystem boom;
	    [SerializeField]
	    private Animator lightAnim;
	    [SerializeField]
	    private TeleportCollider collider;
	    [SerializeField]
	    private Vector3 target;
    	[SerializeField]
    	private GameObject audioSource;

	    /// <summary>
	    /// Local only; records whether the particles were started, so the error path plays the
	    /// burst only when they were on.
	    /// </summary>
	    private bool m_ParticlesEnabled;
        /// <summary>
        /// Local, unsynced switch: the first Error visual on this peer plays the power-off sound,
        /// and every later one shows the error bubble.
        /// </summary>
        private bool flag = false;

	    /// <summary>
	    /// True only in Active with a stored timestamp, so a second activation during the countdown
	    /// neither restarts it nor restarts the particles.
	    /// </summary>
	    private bool IsTeleporting => State == TerminalState.Active && Data.TeleportTimeout != -1;

	    protected override void Start()
	    {
		    base.Start();
		    Sound.LocalLoop(audioSource, "GeneratorSmallWork");
	    }

        public override void OnAuthority(bool hasAuthority)
        {
            base.OnAuthority(hasAuthority);
            if (hasAuthority && State != TerminalState.Error)
            {
                if (Locator.QuestSystem.IsQuestCompleted(THE_DOOR_QUEST_ID))
                {
                    AuthCloseTerminal();
                }
            }
        }

        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);
            // A terminal already in Error never subscribes; OnUninit unsubscribes anyway, which
            // does nothing when no handler was added.
            if (State != TerminalState.Error)
            {
                Locator.QuestSystem.OnQuestStateChange += OnQuestStateChanged;
            }
        }

        public override void OnUninit()
        {
            base.OnUninit();
            Locator.QuestSystem.OnQuestStateChange -= OnQuestStateChanged;
        }

        private void OnQuestStateChanged(string questId, CompletionState state, KeyValueStorage.UID sender)
        {
            if (!HasAuthority)
                return;
            if (questId == THE_DOOR_QUEST_ID)
            {
                if(state == CompletionState.Completed)
                    AuthCloseTerminal();
            }
        }

        private void AuthCloseTerminal()
        {
            if (!HasAuthority)
                return;
            
            Data.TeleportTimeout = -1;
            SetDirty("Teleportation interrupted");

            AuthSetState(TerminalState.Error);
            AuthPerform();
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender);
            LoopBubbles(new []{"Dialog:S11TheDoor:RadWarning"});
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
		{
			base.AuthPerformActive(sender);
			// The sender must resolve to a Player; otherwise the activation does nothing.
			Player player = Locator.ObjectCreator.Get<Player>(sender);
			if (player == null)
				return;
			
            if (!IsTeleporting)
            {
                player.MindSystem.Think("S11TeleportStart");
                Data.TeleportTimeout = StartTimeout();
                SetDirty("Teleport started");
            }
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
		{
            base.VisualPerformActive(sender);
            if(!IsTeleporting)
                SetParticles(true);
        }

        protected override void VisualPerformError(KeyValueStorage.UID sender)
        {
            base.VisualPerformError(sender);
            if(m_ParticlesEnabled)
                SetParticles(false);
            if (flag == false)
            {
	            flag = !flag;
				Sound.LocalStop(audioSource);
	            Sound.LocalPlay(audioSource, "generator_power_off");
            }
            else 
                LoopBubbles(new []{"Dialog:Terminal:Error"});
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (!HasAuthority)
                return;

            if (IsTeleporting && AuthCheckTimeout(ref Data.TeleportTimeout, TELEPORT_DELAY))
            {
                if (collider.Players.Any())
                {
                    Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11TeleportedIntoPast"));
                    foreach (Player player in collider.Players)
                    {
                        player.Windows.OpenOrQueueWindow(BrandNewUI.WindowType.BlackScreen);
                        // The target is the tile position plus (-10, 9, 40), where 90.7 minus 81.7
                        // gives the height offset of 9.
                        Vector3 position = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("SideQuest-11-2")) + new Vector3(-10, 90.7f-81.7f, 40);
                        player.SendCommand(new SetTransformCmd() {Position = position, Rotation = player.transform.rotation});
                        player.Windows.CloseOrQueueWindow(BrandNewUI.WindowType.BlackScreen);
                    }
                }
                else
                {
                    SetParticles(false);
                } 
            }
        }

        private void SetParticles(bool enable)
        {
	        if (enable)
	        {
		        parts.Play();
		        Sound.LocalPlay(lightAnim.gameObject, "Teleport");
		        // Clearing the trigger first drops any LightOn still pending, so only this one
		        // fires.
		        lightAnim.ResetTrigger("LightOn");
		        lightAnim.SetTrigger("LightOn");
	        }
	        else
	        {
		        boom.Play();
		        // Stop(true) also stops child particle systems, and the burst plays as the loop
		        // stops.
		        parts.Stop(true);
	        }

	        m_ParticlesEnabled = enable;
        }
    }
}
