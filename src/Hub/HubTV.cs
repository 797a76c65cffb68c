/*
 * A TV terminal that flips between Active and NonActive on each perform. Active plays a click and
 * looping white noise and shows the noise object. NonActive stops the sound, clicks and hides the
 * noise object. On init the audio spread is set to 180 degrees, right away or once the audio
 * source is created.
 */
using KeyValueStorage;
using UnityEngine;

namespace Hub
{
	public class HubTV : Terminal
	{
		[SerializeField]
		private GameObject noise;

		public override void OnInit(bool hasAuthority)
		{
			base.OnInit(hasAuthority);
			if (Sound.IsAudioSourceInitialzed)
			{
				SetSpread(GetComponent<AudioSource>());
			}
			else
			{
				Sound.OnAudioSourceCreate += SetSpread;
			}
			if (hasAuthority)
			{
				// Any saved state other than Active becomes Active, and Active becomes NonActive,
				// before the terminal is performed.
				AuthSetState((Data.State != TerminalState.Active) ? TerminalState.Active : TerminalState.NonActive);
				AuthPerform();
			}
		}

		private void SetSpread(AudioSource s)
		{
			s.spread = 180f;
		}

		public override void AuthPerform(UID sender)
		{
			// States other than Active and NonActive are ignored, so nothing is performed.
			TerminalState state = base.State;
			if (state != TerminalState.NonActive)
			{
				if (state == TerminalState.Active)
				{
					AuthSetState(TerminalState.NonActive);
					base.AuthPerform(sender);
				}
			}
			else
			{
				AuthSetState(TerminalState.Active);
				base.AuthPerform(sender);
			}
		}

		protected override void VisualPerformActive(UID sender)
		{
			base.VisualPerformActive(sender);
			noise.SetActive(true);
		}

		protected override void AuthPerformActive(UID sender)
		{
			base.AuthPerformActive(sender);
			Sound.CmdPlay("TvClick", 8f, true);
			Sound.CmdLoop("WhiteNoise", 8f);
		}

		protected override void VisualPerformNonActive(UID sender)
		{
			base.VisualPerformNonActive(sender);
			noise.SetActive(false);
		}

		protected override void AuthPerformNonActive(UID sender)
		{
			base.AuthPerformNonActive(sender);
			Sound.CmdStop();
			Sound.CmdPlay("TvClick", 8f, true);
		}
	}
}
