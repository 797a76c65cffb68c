/*
 * A door terminal whose saved Used flag lets its door be triggered only once. Performing while
 * NonActive switches to Active and performs again. The first Active perform sends the door the
 * Error state and performs it.
 */
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

namespace Hub
{
	public sealed class StationDoorTerminalData : TerminalData
	{
		public bool Used;

		public override NetDataType DataType
		{
			get
			{
				return NetDataType.StationDoorTerminal;
			}
		}

		public override void Serialize(NetworkWriter writer)
		{
			base.Serialize(writer);
			// Serialize and Deserialize must stay in the same order: base fields first, then Used.
			writer.Write(Used);
		}

		public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
		{
			base.Deserialize(reader, formatVersion);
			Used = reader.ReadBoolean();
		}
	}

	public class StationDoorTerminal : Terminal<StationDoorTerminalData>
	{
		[SerializeField]
		private Door door;

		protected override void AuthPerformNonActive(UID sender)
		{
			base.AuthPerformNonActive(sender);
			AuthSetState(TerminalState.Active);
			AuthPerform();
		}

		protected override void AuthPerformActive(UID sender)
		{
			base.AuthPerformActive(sender);
			// Used is saved with the terminal data, so later Active performs skip the door.
			if (!Data.Used)
			{
				Data.Used = true;
				door.SendSetStateCmd(TerminalState.Error);
				door.Perform(sender);
			}
		}

		protected override void VisualPerformActive(UID sender)
		{
			base.VisualPerformActive(sender);
			LoopBubbles(new string[1] { "Dialog:Terminal:DoorOpened" });
		}
	}
}
