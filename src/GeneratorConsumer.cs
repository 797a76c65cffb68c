/*
 * Handles a terminal that becomes active when it is broken while the local quest state holds a
 * "Generator" item. The item is removed and the consumed flag is set in the terminal's data, which
 * is serialized with it. Start takes its usable distance from another usable component on the same
 * object.
 */
using System.Linq;
using Transport;
using UnityEngine;

public sealed class GeneratorConsumerData : TerminalData
{
	public bool Consumed;

	public override NetObjects.NetDataType DataType => NetObjects.NetDataType.GeneratorConsumer;

	public override void Serialize(NetworkWriter writer)
	{
		base.Serialize(writer);
		// The field is written after the base data. Deserialize reads it back in the same
		// position, so the two orders must stay in step.
		writer.Write(Consumed);
	}

	public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		Consumed = reader.ReadBoolean();
	}
}
public class GeneratorConsumer : Terminal<GeneratorConsumerData>
{
	private const string generatorId = "Generator";

	private bool m_Consumed;

	protected override void Start()
	{
		// Excluding this component means the distance is copied from a different UsableCmdRpc on
		// the same object. If there is none, the inherited distance stays.
		UsableCmdRpc usableCmdRpc = System.Linq.Enumerable.FirstOrDefault<UsableCmdRpc>(GetComponents<UsableCmdRpc>(), (UsableCmdRpc i) => i != this);
		if (usableCmdRpc != null)
		{
			usableDistance = usableCmdRpc.usableDistance;
		}
		m_LayerMask = LayerMask.GetMask("Usable");
	}

	protected override void AuthPerformBroken(KeyValueStorage.UID sender)
	{
		base.AuthPerformBroken(sender);
		QuestSystem instance = QuestSystem.GetInstance();
		// The m_Consumed guard lets the item be taken only once, even if the break action repeats.
		if (instance.CheckQuestItem(generatorId) && !m_Consumed)
		{
			instance.RemoveQuestItem(generatorId);
			m_Consumed = true;
			Data.Consumed = true;
			// WithItem mirrors the consumed state, which is true at this point.
			Data.WithItem = m_Consumed;
			SetDirty();
			AuthSetState(TerminalState.Active);
		}
	}
}
