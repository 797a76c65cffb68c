/*
 * Synced flag telling CollapseObserver whether its collapse has happened; one boolean, read back
 * in the order it is written.
 */
using NetObjects;
using Transport;

namespace SideQuest1
{
	public class CollapseObserverData : NetData
	{
		public override NetDataType DataType => NetDataType.CollapseObserverData;
		public bool IsDestroyed;

		public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
		{
			IsDestroyed = reader.ReadBoolean();
		}

		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(IsDestroyed);
		}
	}
}
