/*
 * A data server terminal. Using it while NonActive sets it Active and performs again at once, so
 * one use reaches the Active handler. That handler reports the highest-numbered unfinished S11Find
 * task of S11TheDoor as a custom quest event, then marks the terminal Broken, so later uses only
 * show the already-collected bubble.
 */
using UnityEngine;

namespace SideQuest11
{
	public class ServerTerminal : Terminal
	{
		protected override void AuthPerformNonActive(KeyValueStorage.UID sender)
		{
			base.AuthPerformNonActive(sender);
			AuthSetState(TerminalState.Active);
			AuthPerform(sender);
		}

		protected override void AuthPerformActive(KeyValueStorage.UID sender)
		{
			base.AuthPerformActive(sender);
			SetDirty();
			int lastTask = LastTaskIncomplete();
			if(lastTask == 6)
			{
				Locator.QuestSystem.NotifyEvent(new QuestEvent.Reach("SideQuest-11-1"), sender);
				Player player = Locator.ObjectCreator.Get<Player>(sender);
				if(player != null)
					player.MindSystem.Think("S11FirstServer");
			}
			Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S11ActivateServer-" + lastTask), sender);
			AuthSetState(TerminalState.Broken);
		}

		private int LastTaskIncomplete()
		{
			// Counts down from 6. If 6 and 5 are done and 4 is not, it returns 4 and the event is
			// "S11ActivateServer-4"; with all six done it returns -1.
			for(int i = 6; i >= 1; i--)
			{
				if(!Locator.QuestSystem.IsTaskCompleted("S11TheDoor", "S11Find" + i))
					return i;
			}
			return -1;
		}

		protected override void VisualPerformActive(KeyValueStorage.UID sender)
		{
			base.VisualPerformActive(sender);
			LoopBubbles(new []{ "Dialog:S11TheDoor:DataCollected" });
		}

		protected override void VisualPerformBroken(KeyValueStorage.UID sender)
		{
			base.VisualPerformBroken(sender);
			LoopBubbles(new [] { "Dialog:S11TheDoor:DataAlreadyCollected" });
		}
	}
}
