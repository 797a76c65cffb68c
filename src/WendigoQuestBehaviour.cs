/*
 * Quest side of the wendigo. When its burning ends for the first time, the authority records
 * WasBurned, sends the KillWendigo1 quest event and teleports the wendigo away. Teleporting sends
 * an RPC that plays the teleport particles and the appearing effect on every peer, then removes
 * the object. WasBurned is synced and checked first, so later burnings send nothing, and a spawner
 * can create the wendigo already marked as burned.
 */
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;
using NewNetMsg;

public class WendigoQuestBehaviourData : NetData
{	
	public bool WasBurned;
	
	public override NetDataType DataType => NetDataType.WendigoQuestBehaviourData;
	public override void Serialize(NetworkWriter writer)
	{
		writer.Write(WasBurned);
	}

	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		WasBurned = reader.ReadBoolean();
	}
}

public class WendigoQuestBehaviour : NetBehaviour<WendigoQuestBehaviourData>
{
	private WendigoCreature m_WendigoCreature;
	/// <summary>
	/// Looks up the WendigoCreature component on first use and caches it.
	/// </summary>
	private WendigoCreature WendigoCreature => m_WendigoCreature ?? (m_WendigoCreature = GetComponent<WendigoCreature>());
	
	private readonly int TeleportTriggerID = Animator.StringToHash("Activate");
	
	[SerializeField] private Animator m_TeleportParticles = null;
	[SerializeField] private Transform m_DisappearingParticlesTransform = null;

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		
		Identity.RegisterRPCHandler<WendigoTeleportingRpc>(
			_ =>
			{
				m_TeleportParticles.gameObject.SetActive(true);
				m_TeleportParticles.SetTrigger(TeleportTriggerID);

				Locator.ObjectCreator.VisualEffectCenter.CmdPlayAtPosition(
					VisualEffectType.WendigoAppearing, m_DisappearingParticlesTransform.position);
			});

		(WendigoCreature.Control as WendigoCreatureControl).BurningStopped += OnBurningStopped;
	}

	public override void OnUninit()
	{
		base.OnUninit();
		
		(WendigoCreature.Control as WendigoCreatureControl).BurningStopped -= OnBurningStopped;
	}

	private void OnBurningStopped()
	{
		if(!HasAuthority || Data.WasBurned)
			return;
		
		Data.WasBurned = true;
		SetDirty(nameof(Data.WasBurned));

		Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("KillWendigo1"));
		
		TeleportWendigoAway();
	}

	public void TeleportWendigoAway()
	{
		SendRpc(new WendigoTeleportingRpc());
		Identity.Remove(1f);
	}
}
