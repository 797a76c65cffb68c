/*
 * Blockade with two states. Intact adds nothing of its own, while entering Ruined runs the whole
 * destruction sequence. On the authority side, Ruined sends a one-time think message to each
 * Player found in the m_MindCollder area, raises the S17LaunchTorpedo quest event and then calls
 * Remove. On the visual side it shakes the camera and plays an underwater explosion sound.
 * Q17TorpedoTerminal requests Ruined when its charging ends.
 */
using System.Collections.Generic;
using Transport;
using UnityEngine;

public class Q17CaveBlockade : NewTerminal
{
	private class Intact : NewTerminalState<Q17CaveBlockade>
	{
		public Intact(Q17CaveBlockade terminal)
			: base(terminal)
		{
		}

		public override string Id => "Intact";
	}

	private class Ruined : NewTerminalState<Q17CaveBlockade>
	{
		public Ruined(Q17CaveBlockade terminal)
			: base(terminal)
		{
		}

		public override string Id => "Ruined";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			// Without an assigned collider the think messages are skipped, but the quest event and
			// the Remove call still happen.
			if (Terminal.m_MindCollder != null)
			{
				var objectsInArea = Terminal.m_MindCollder.GetObjectsInArea<Player>(LayerMask.GetMask("Player"));
				var array = objectsInArea;
				foreach (Player player in array)
				{
					player.SendCommand(new ThinkCmdMsg
					{
						Once = true,
						ThinkId = "Mind:Submarine:TorpedoAttack"
					});
				}
			}
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S17LaunchTorpedo"));
			Terminal.Remove();
		}

		public override void VisualEnterState()
		{
			base.VisualEnterState();
			BrandNewUI.CameraMovement.instance.CameraShake.Shake(1f, 1f);
			BackgroundSound.instance.PlaySound("UnderwaterExplosion");
		}
	}

	[SerializeField]
	private BoxCollider m_MindCollder;

	public INewTerminalState IntactState => GetStateById("Intact");

	public INewTerminalState RuinedState => GetStateById("Ruined");

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			INewTerminalState intact = new Intact(this);
			INewTerminalState ruined = new Ruined(this);
			return new Dictionary<string, INewTerminalState>
			{
				{
					intact.Id,
					intact
				},
				{
					ruined.Id,
					ruined
				}
			};
		}
	}
}
