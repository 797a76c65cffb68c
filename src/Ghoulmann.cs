/*
 * Runs a breakable terminal whose networked data holds a can-be-hit flag and three timeouts. On
 * the authority it becomes hittable after the timeout started in CreateInitialData. A hit from a
 * collider carrying AttackTrigger, or the longer break timeout, switches it to Broken and performs
 * it. Performing Broken starts a removal timeout, after which the object removes itself. Visually
 * it goes ragdoll, stops its speech bubbles and sinks into the ground.
 */
using NetObjects;
using Transport;
using UnityEngine;
using System.Collections;

public sealed class GhoulmannScriptData : TerminalData
{
	public bool CanBeHit;
	public float CanBeHitTimeout;
	public float RemoveTimeout;
	public float BreakTimeout;

	public override NetDataType DataType
	{
		get { return NetDataType.GhoulmannScript; }
	}

	public override void Serialize(NetworkWriter writer)
	{
		// Base terminal fields come first, and Deserialize reads them back first to match.
		base.Serialize(writer);
		writer.Write(CanBeHit);
		writer.Write(CanBeHitTimeout);
		writer.Write(RemoveTimeout);
		writer.Write(BreakTimeout);
	}

	public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
	{
		base.Deserialize(reader, formatVersion);
		CanBeHit = reader.ReadBoolean();
		CanBeHitTimeout = reader.ReadSingle();
		RemoveTimeout = reader.ReadSingle();
		BreakTimeout = reader.ReadSingle();
	}
}

public class GhoulmannScript : Terminal<GhoulmannScriptData>
{
	private bool m_WasHit;

	protected override void Start()
	{
		base.Start();

		m_LifeTime = 3f;

		// Which set of bubble lines loops depends on whether the named quest is completed.
		if (QuestSystem.GetInstance().IsQuestCompleted("S11TheDoor"))
		{
	        LoopBubbles(new string[] { "Dialog:M3ComplexEntrance:Sentinel_Dialog1", "Dialog:M3ComplexEntrance:Sentinel_Dialog2", "Dialog:M3ComplexEntrance:Sentinel_Dialog3", "Dialog:M3ComplexEntrance:Sentinel_Dialog4" });
        }
        else
        {
	        LoopBubbles(new string[] { "Dialog:M3ComplexEntrance:Sentinel_Dialog5", "Dialog:M3ComplexEntrance:Sentinel_Dialog6", "Dialog:M3ComplexEntrance:Sentinel_Dialog7" });
        }

	}

	public override void CreateInitialData()
	{
		base.CreateInitialData();

		Data.CanBeHitTimeout = StartTimeout();
		Data.BreakTimeout = StartTimeout();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		if (HasAuthority)
		{
			if (State == TerminalState.Broken)
			{
				// While broken, only the remove timeout is checked, against 5f.
				if (AuthCheckTimeout(ref Data.RemoveTimeout, 5f))
				{
					Remove();
					// Returns right after Remove so nothing else runs on this update.
					return;
				}
			}
			else
			{
				if (AuthCheckTimeout(ref Data.CanBeHitTimeout, 5f))
				{
					Data.CanBeHit = true;
					// Marks the data dirty so the changed CanBeHit flag is picked up.
					SetDirty(null);
				}
				if (AuthCheckTimeout(ref Data.BreakTimeout, 65f))
				{
					AuthSetState(TerminalState.Broken);
					AuthPerform();
				}
			}
		}
	}

	private void OnTriggerEnter(Collider collider)
	{
		// Ignores contacts until CanBeHit is set, and ignores any collider without an
		// AttackTrigger.
		if (!Data.CanBeHit || collider == null || collider.GetComponent<AttackTrigger>() == null)
			return;

		if (HasAuthority)
		{
			AuthSetState(TerminalState.Broken);
			AuthPerform();
		}
	}

	protected override void AuthPerformBroken(KeyValueStorage.UID sender)
	{
		base.AuthPerformBroken(sender);

		// Starting the remove timeout here is what lets OnUpdate later remove the broken object.
		Data.RemoveTimeout = StartTimeout();
		SetDirty();
	}

	protected override void VisualPerformBroken(KeyValueStorage.UID sender)
	{
		base.VisualPerformBroken(sender);
		GetComponent<Animator>().enabled = false;
		GetComponent<Ragdoll>().Active(true);
		StartCoroutine(VisualDeath());
	}

	IEnumerator VisualDeath()
	{
		BackgroundSound.instance.PlaySound("ghoulHit", 0.0f);
		StopBubbles();
		yield return new WaitForSeconds(3);
		GetComponent<Ragdoll>().Active(false);

		// Sinks the body by up to 2 units. count grows by deltaTime/5, so 2 units takes about 10
		// seconds.
		float count = 0.0f;
		float oldPosy = transform.position.y;
		while (count < 2)
		{
			transform.position = new Vector3(transform.position.x, oldPosy - count, transform.position.z);
			count += Time.deltaTime / 5;
			yield return new WaitForEndOfFrame();
		}
	}
}
