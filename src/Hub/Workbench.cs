/*
 * Opens the workbench window for the performing player, owned by their workshop. Without a
 * workshop a requirement bubble loops, and an unresolved sender is ignored.
 */
using BrandNewUI;
using KeyValueStorage;
using Transport;
using UnityEngine;

namespace Hub
{
	public class Workbench : Terminal
	{
		public override void Perform(UID sender)
		{
			Player player = Locator.ObjectCreator.Get<Player>(sender);
			if (!(player == null))
			{
				if (player.Buildings.WorkshopInfo == null)
				{
					LoopBubble("Workbench:Require");
					return;
				}
				OpenWindowCmd openWindowCmd = new OpenWindowCmd();
				openWindowCmd.WindowType = WindowType.Workbench;
				openWindowCmd.WindowOwner = player.Buildings.WorkshopInfo.UID;
				player.Windows.SendCommand(openWindowCmd);
			}
		}
	}
}
