/*
 * Networked state for the final laboratory. It holds three teleport-part flags, derives the ending
 * number from them and ends the game. Flags are changed only through a SetTeleportPartActiveCmd,
 * whose handler is registered in OnInit, writes Data and marks it dirty. Coroutines run on a
 * JobMaker that is created on first use and named after this object.
 */
using System;
using System.Collections;
using System.Linq;
using NetObjects;
using Transport;
using UnityEngine;
using NewNetMsg;

public class FinalLaboratorySystem : NetBehaviour<FinalLaboratorySystemData>
{
	private JobMaker Jober
	{
		get
		{
			return this.m_Jober ?? (this.m_Jober = JobMaker.CreateJobMakerWithOwner(base.gameObject.name));
		}
	}
	/// <summary>
	/// Starts with an empty handler, so raising it with no subscribers does not throw.
	/// </summary>
	public event Action EndGameReached = delegate { return; };

	public void TeleportToLaboratory(KeyValueStorage.UID player)
	{
		this.Jober.StartCoroutine(this.TeleportingToLaboratory(player));
	}

	public int EndingID
	{
		get
		{
			// One plus one for each active part, so 1 to 4. Example: crystal and electronics set,
			// generators not, gives 3.
			int num = 1;
			
			if (this.Data.IsCrystalQualityHigh)
			{
				num++;
			}
			if (this.Data.IsGeneratorsCalibrated)
			{
				num++;
			}
			if (this.Data.IsElectronicsEnabled)
			{
				num++;
			}
			return num;
		}
	}

	public bool IsTeleportPartActive(TeleportPart part)
	{
		switch (part)
		{
		case TeleportPart.Crystal:
			return this.Data.IsCrystalQualityHigh;
		case TeleportPart.Generators:
			return this.Data.IsGeneratorsCalibrated;
		case TeleportPart.Electronics:
			return this.Data.IsElectronicsEnabled;
		default:
			return false;
		}
	}

	public void SetTeleportPartActive(TeleportPart part, bool isActive)
	{
		this.SendCommand<SetTeleportPartActiveCmd>(new SetTeleportPartActiveCmd
        {
            TeleportPart = part,
            Active = isActive
        });
	}

	public void TriggerEndGameLocal()
	{
		NetManager netManager = FindObjectOfType<NetManager>();
		// When hosting a server whose visibility is not the default value, waits for the other
		// clients to leave before raising EndGameReached. Otherwise it raises the event at once.
		if (netManager.HostActive && netManager.MasterStore.GameInfo.ServerVisibility != default(ServerVisibility))
		{
			this.Jober.StartCoroutine(this.WaitForAllClientsDisconnect(netManager));
			return;
		}
		this.EndGameReached();
	}

	private IEnumerator WaitForAllClientsDisconnect(NetManager netManager)
	{
		float time = 0f;
		// Ends when only one client remains or after just over 3 seconds, whichever comes first.
		while (netManager.Server.Clients.Count() > 1 && time <= 3f)
		{
			time += Time.deltaTime;
			yield return null;
		}
		this.EndGameReached();
		yield break;
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		this.Identity.RegisterCommandHandler<SetTeleportPartActiveCmd>(new Action<SetTeleportPartActiveCmd>(this.SetTeleportPartActiveHandler));
	}

	private IEnumerator TeleportingToLaboratory(KeyValueStorage.UID player)
	{
		Vector3 position = TileTemplate.GetPosition(Locator.World.GetIndexByTileId("Laboratory"));
		// Fixed offset from the Laboratory tile's position; the black screen is closed one second
		// after the transform is sent.
		position.x -= 24f;
		position.y += 7f;
		position.z -= 17f;
        SetTransformCmd cmd = new SetTransformCmd
        {
            Position = position,
            Rotation = Quaternion.identity,
            Receiver = (uint)player
        };
        this.SendCommand(cmd);
		yield return new WaitForSeconds(1f);
		this.SendCommand<CloseWindowCmd>(new CloseWindowCmd
        {
            WindowType = BrandNewUI.WindowType.BlackScreen,
            Receiver = (uint)player
        });
        yield break;
	}

	private void SetTeleportPartActiveHandler(SetTeleportPartActiveCmd cmd)
	{
		switch (cmd.TeleportPart)
		{
		case TeleportPart.Crystal:
			this.Data.IsCrystalQualityHigh = cmd.Active;
			break;
		case TeleportPart.Generators:
			this.Data.IsGeneratorsCalibrated = cmd.Active;
			break;
		case TeleportPart.Electronics:
			this.Data.IsElectronicsEnabled = cmd.Active;
			break;
		}
		// Marked dirty even for a part the switch does not handle.
		this.SetDirty("SetTeleportPart");
	}

    private JobMaker m_Jober;
    
}
