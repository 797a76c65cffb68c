/*
 * Kills a creature once a networked lifetime runs out. AuthStartDeathTimer runs only on the
 * authority: it stores the lifetime, starts the timer and marks the data dirty. Each OnUpdate then
 * asks AuthCheckTimeout whether that lifetime has passed and, if so, commands the attached
 * Creature to die.
 */
using UnityEngine;

namespace NetObjects
{
	public class CreatureDelayedDeathData : NetData
	{
		public float Timer = -1f;

		public float LifeTime;

		public override NetDataType DataType => NetDataType.CreatureDelayedDeathData;

		public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
		{
			// Fields are read in the same order Serialize writes them: Timer, then LifeTime.
			Timer = reader.ReadSingle();
			LifeTime = reader.ReadSingle();
		}

		public override void Serialize(Transport.NetworkWriter writer)
		{
			writer.Write(Timer);
			writer.Write(LifeTime);
		}
	}

	[RequireComponent(typeof(Creature))]
	public class CreatureDelayedDeath : NetBehaviour<CreatureDelayedDeathData>
	{
		private Creature m_Creature;

		private Creature Creature => m_Creature ?? (m_Creature = GetComponent<Creature>());

		public override void OnUpdate()
		{
			base.OnUpdate();
			if (AuthCheckTimeout(ref Data.Timer, base.Data.LifeTime))
			{
				Creature.CommandDie();
			}
		}

		public void AuthStartDeathTimer(float lifetime)
		{
			if (HasAuthority)
			{
				Data.LifeTime = lifetime;
				Data.Timer = StartTimeout();
				SetDirty("Delayed death started");
			}
		}
	}
}
