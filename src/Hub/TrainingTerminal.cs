/*
 * Opens the training window for the performing player, owned by their shelter. Without a shelter
 * it shows a requirement bubble, and an unresolved sender does nothing.
 */
using BrandNewUI;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace Hub
{
	public class TrainingTerminal : Terminal
	{
		public override void Perform(UID sender)
		{
			Player player = Locator.ObjectCreator.Get<Player>(sender);
			if (!(player == null))
			{
				if (player.Buildings.ShelterInfo == null)
				{
					LoopBubble("TrainingTerminal:Require");
					return;
				}
				OpenWindowCmd openWindowCmd = new OpenWindowCmd();
				openWindowCmd.WindowType = WindowType.TrainingTerminal;
				openWindowCmd.WindowOwner = player.Buildings.ShelterInfo.UID;
				player.Windows.SendCommand(openWindowCmd);
			}
		}
	}
}
