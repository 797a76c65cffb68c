/*
 * Switches a hologram wall from intact to broken through CmdBreak. Entering Broken on the Auth
 * side unfades the secret room's ceiling, while the Visual side plays particles and a sound and
 * swaps the wall models after a configurable delay. UpdateVisualState in each state applies the
 * finished look at once, without the animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects
{
	[RequireComponent(typeof(Sound))]
	public class HologramBrokenWall : NewTerminal
	{
		[SerializeField]
		private GameObject m_UnbrokenWall;

		[SerializeField]
		private GameObject m_BrokenWall;

		[SerializeField]
		private ParticleSystem m_BreakageParticles;

		/// <summary>
		/// Seconds between the start of the particles and sound and the swap of the wall models.
		/// </summary>
		[SerializeField]
		private float m_BreakageAnimationDelay;

		[SerializeField]
		private string m_BreakageSoundId;

		[SerializeField]
		private CeilingFadeTerminal m_SecretRoomCeiling;

		protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
		{
			get
			{
				NewTerminal<NewTerminalData>.INewTerminalState unbroken = new Unbroken(this);
				NewTerminal<NewTerminalData>.INewTerminalState broken = new Broken(this);
				return new Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState>
				{
					{
						unbroken.Id,
						unbroken
					},
					{
						broken.Id,
						broken
					}
				};
			}
		}

		private NewTerminal<NewTerminalData>.INewTerminalState UnbrokenState => GetStateById("Unbroken");

		private NewTerminal<NewTerminalData>.INewTerminalState BrokenState => GetStateById("Broken");

		public void CmdBreak()
		{
			// Only Unbroken leads to Broken; a call while already Broken does nothing, so the
			// ceiling unfade is not triggered again.
			if (State.IsEqual(UnbrokenState))
			{
				CmdSetState(BrokenState);
			}
		}

		public class Unbroken : NewTerminalState<HologramBrokenWall>
		{
			public override string Id => "Unbroken";

			public Unbroken(HologramBrokenWall terminal)
				: base(terminal)
			{
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.m_BrokenWall.SetActive(value: false);
				Terminal.m_UnbrokenWall.SetActive(value: true);
			}
		}

		public class Broken : NewTerminalState<HologramBrokenWall>
		{
			public override string Id => "Broken";

			public Broken(HologramBrokenWall terminal)
				: base(terminal)
			{
			}

			public override void AuthEnterState()
			{
				base.AuthEnterState();
				Terminal.m_SecretRoomCeiling.CmdUnfade();
			}

			public override void VisualEnterState()
			{
				base.VisualEnterState();
				Terminal.StartCoroutine(BreakageAnimation());
			}

			public override void UpdateVisualState()
			{
				base.UpdateVisualState();
				Terminal.m_UnbrokenWall.SetActive(value: false);
				Terminal.m_BrokenWall.SetActive(value: true);
			}

			private IEnumerator BreakageAnimation()
			{
				Terminal.m_BreakageParticles.Play();
				Terminal.Sound.CmdPlay(Terminal.m_BreakageSoundId, 25f);
				// Until this delay ends both wall models stay as they were, so the intact wall is
				// still seen while the particles start.
				yield return new WaitForSeconds(Terminal.m_BreakageAnimationDelay);
				Terminal.m_UnbrokenWall.SetActive(value: false);
				Terminal.m_BrokenWall.SetActive(value: true);
			}
		}
	}
}
