/*
 * Runs a tape recorder as two states. A use in NonActive starts Playing. Playing starts a
 * coroutine that shows each transcript phrase as a popup and as subtitles to players in the zone,
 * and it plays the start and loop sounds. The terminal returns to NonActive on a second use or
 * when the summed phrase lifetimes have passed. On exit it stops the coroutine and the sound and
 * plays the end sound.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(Sound))]
	public class TapeRecorderTerminal : NewTerminal<TapeRecorderTerminalData>
	{
		[SerializeField] 
		private Collider m_SubtitlesZone;
		[SerializeField]
		private PhraseWithSubtitles[] m_RecorderTranscript;
		[SerializeField]
		private string m_StartPlayingSoundId;

		[SerializeField] 
		private string m_LoopPlayingSoundId;

		[SerializeField] 
		private string m_EndPlayingSoundId;

		private Coroutine m_SpeakingRoutine;
		
		/// <summary>
		/// -1 marks that the total has not been computed yet.
		/// </summary>
		private float m_RecordDuration = -1f;
		
		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				var nonActive  = new NonActive(this);
				var playing = new Playing(this);

				return new Dictionary<string, INewTerminalState>
				{
					{ nonActive.Id, nonActive },
					{ playing.Id, playing }
				};
			}
		}
		
		private INewTerminalState NonActiveState => GetStateById("NonActive");
		
		private INewTerminalState PlayingState => GetStateById("Playing");

		/// <summary>
		/// Sums every phrase's LifeTime once and caches it; for example, lifetimes 2.5, 4 and 3.5
		/// give 10 seconds of playback.
		/// </summary>
		private float RecordDuration
		{
			get
			{
				if (m_RecordDuration != -1f)
				{
					return m_RecordDuration;
				}
				return m_RecordDuration = m_RecorderTranscript
				.Aggregate(0f, (sum, phr) => sum + phr.LifeTime);
			}
		}

		/// <summary>
		/// Stops any running routine before starting a new one, so at most one transcript plays at
		/// a time.
		/// </summary>
		private void AuthSay(params PhraseWithSubtitles[] phrases)
		{
			if (HasAuthority == false)
			{
				return;
			}
			AuthStopSaying();
			m_SpeakingRoutine = StartCoroutine(CmdSayRoutine(phrases));
		}

		private void AuthStopSaying()
		{
			if (HasAuthority == false)
			{
				return;
			}
			
			if (m_SpeakingRoutine != null)
			{
				StopCoroutine(m_SpeakingRoutine);
			}
		}

		/// <summary>
		/// For each phrase in turn, shows it and sends subtitles to the players who are in the zone
		/// at that moment, then waits that phrase's lifetime. The total wait therefore matches
		/// RecordDuration.
		/// </summary>
		private IEnumerator CmdSayRoutine(params PhraseWithSubtitles[] phrases)
		{
			foreach (var phrase in phrases)
			{
				ShowPopupViaRpc(phrase.Text, phrase.LifeTime);
				
				foreach (var player in m_SubtitlesZone.GetObjectsInArea<Player>(LayerMask.GetMask("Player")))
				{
					player.SendCommand(
						new Transport.ShowSubtitlesCmd
						{
							Name = phrase.SpeakerName,
							Text = phrase.Text,
							Time = phrase.LifeTime
						});
				}
				
				yield return new WaitForSeconds(phrase.LifeTime);
			}
		}
		
		public class NonActive : NewTerminalState<TapeRecorderTerminal>
		{
			public override string Id
			{
				get { return "NonActive"; }
			}

			public NonActive(TapeRecorderTerminal terminal) : base(terminal) { }

			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.AuthSetState(Terminal.PlayingState);
			}
		}

		public class Playing : NewTerminalState<TapeRecorderTerminal>
		{
			public override string Id
			{
				get { return "Playing"; }
			}
			
			
			public Playing(TapeRecorderTerminal terminal) : base(terminal) { }

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				
				Terminal.AuthSay(Terminal.m_RecorderTranscript);
				
				Terminal.Sound.CmdPlay(Terminal.m_StartPlayingSoundId, 10f, true);
				Terminal.Sound.CmdLoop(Terminal.m_LoopPlayingSoundId, 10f);
				
				// The playback timer is stored in synced data, and OnUpdate compares it against
				// RecordDuration.
				Data.Timer = Terminal.StartTimeout();
				SetDirty("Playing record started");
			}

			/// <summary>
			/// Using the recorder again while it plays stops it early.
			/// </summary>
			public override void AuthPerformState(KeyValueStorage.UID sender)
			{
				base.AuthPerformState(sender);
				Terminal.AuthSetState(Terminal.NonActiveState);
			}

			public override void OnUpdate()
			{
				base.OnUpdate();
				if (HasAuthority && 
				    Terminal.AuthCheckTimeout(ref Data.Timer, Terminal.RecordDuration))
				{
					Terminal.AuthSetState(Terminal.NonActiveState);
				}
			}

			/// <summary>
			/// Covers both the early stop and the natural end: the subtitles stop, the loop is
			/// stopped and the end sound plays.
			/// </summary>
			public override void AuthExitState()
			{
				base.AuthExitState();
				Terminal.AuthStopSaying();

				Terminal.Sound.CmdStop();
				Terminal.Sound.CmdPlay(Terminal.m_EndPlayingSoundId, 10f, true);
			}
		}
	}
}
