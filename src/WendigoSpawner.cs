/*
 * Spawns one quest wendigo when a chosen quest step is complete and keeps its UID in synced data.
 * The spawn is attempted on initialization if the step is already done, or later when the step
 * completes. Only the authority creates it, and only while no valid UID is stored. The new object
 * gets a transform at the spawn point and quest data seeded from m_WasBurned. Crystal terminals
 * read the stored UID to send the wendigo away.
 */
using System.Collections.Generic;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

public class WendigoSpawnerData : NetData
{
	public UID Wendigo;
	
	public override NetDataType DataType => NetDataType.WendigoSpawnerData;
	
	public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
	{
		// The UID travels as a packed unsigned 32-bit value, matching Serialize.
		Wendigo = (UID)reader.ReadPackedUInt32();
	}

	public override void Serialize(NetworkWriter writer)
	{
		writer.WritePackedUInt32((uint)Wendigo);
	}
}

public class WendigoSpawner : NetBehaviour<WendigoSpawnerData>
{
    public UID Wendigo => Data.Wendigo;

    [SerializeField]
    private Transform m_WendigoSpawnPosition = null;
    [SerializeField]
    private bool m_WasBurned = false;
    
    [SerializeField] 
    private string m_QuestID = null;
    [SerializeField] 
    private string m_QuestStep = null;

    [SerializeField]
    private WendigoAppearingParticles m_AppearingParticlesPrefab = null;
    [SerializeField]
    private Vector3 m_AppearingParticlesOffset = Vector3.zero;

    public override void OnInit(bool hasAuthority)
    {
	    base.OnInit(hasAuthority);
	    
        Identity.RegisterRPCHandler<WendigoAppearingEffectRpc>(RecieveWendigoAppearingEffectsRpc);
    }

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);        

        if (Locator.QuestSystem.IsTaskCompleted(m_QuestID, m_QuestStep))
        {
            AuthTrySpawnWendigo();
        }
        else
        {
            Locator.QuestSystem.OnQuestStepComplete += OnQuestStepComplete;
        }
    }

    public override void OnUninit()
    {
        base.OnUninit();
        Locator.QuestSystem.OnQuestStepComplete -= OnQuestStepComplete;
    }

    private void OnQuestStepComplete(string questId, string stepId)
    {
        if (questId == m_QuestID && stepId == m_QuestStep)
            AuthTrySpawnWendigo();
    }

    private void RecieveWendigoAppearingEffectsRpc(WendigoAppearingEffectRpc rpc)
    {
        // Runs on every peer that receives the RPC, placing the particles at the spawn point plus
        // the offset.
        Instantiate(m_AppearingParticlesPrefab, m_WendigoSpawnPosition.position + m_AppearingParticlesOffset, Quaternion.identity);
    }

    private void AuthTrySpawnWendigo()
    {
        if (!HasAuthority || Data.Wendigo.IsValid) 
            return;
        
        // The appearing effect is sent only when a particle prefab is assigned.
        if (m_AppearingParticlesPrefab != null)
        {
	        SendRpc(new WendigoAppearingEffectRpc());
        }
            
        Locator.ObjectCreator.RequestCreateWithData("Wendigo",
	        TileTemplate.GetIndex(m_WendigoSpawnPosition.position).ToCode(),
	        NetData.SerializeObject(new List<NetData>()
	        {
		        new NetTransformData{Position = m_WendigoSpawnPosition.position, Rotation = Quaternion.identity},
		        new WendigoQuestBehaviourData() {WasBurned = m_WasBurned}
	        }),
	        identity =>
	        {
		        // Storing the UID makes later calls return early, so this spawner does not create
		        // a second wendigo.
		        Data.Wendigo = identity.UID;
		        SetDirty("WendigoSpawned");

		        var sound = identity.GetComponent<Sound>();
		        if (sound != null)
			        sound.CmdPlay("WendigoAppearing", 15f, true, false);
	        },
	        false);
    }
}
