/*
 * A one-shot trigger that starts the bridge cut scene. A living, locally controlled player
 * entering it sets the terminal Active and performs it. The authority then switches it straight to
 * NonActive and performs again, so every instance disables this trigger's collider after a single
 * run.
 */
using System;
using System.Linq;
using UnityEngine;
using OldTerminal;
using Transport;

public class CutSceneTrigger : Terminal
{
    
    private void OnTriggerEnter(Collider other)
	{
		Player player = other.GetComponent<Player>();
		if (player == null || player.Dead || !player.HasAuthority)
		{
			return;
		}
		if (this.State != TerminalState.Active)
		{
			this.SendSetStateCmd(TerminalState.Active);
            this.Perform();
        }
    }

	protected override void AuthPerformActive(KeyValueStorage.UID sender)
	{
		base.AuthPerformActive(sender);
		this.AuthSetState(TerminalState.NonActive);
		this.AuthPerform();
	}

	protected override void VisualPerformActive(KeyValueStorage.UID sender)
	{
		base.VisualPerformActive(sender);
		// Without an entry for this client there is no character to show, so the cut scene is
		// skipped locally.
		PlayerInfo playerInfo = Locator.ObjectCreator.DirectorReplica.PlayerInfos.FirstOrDefault((PlayerInfo p) => p.ClientId == LocalClient.MyId);
		if (playerInfo == null)
		{
			return;
		}
		foreach (PlayerClone playerClone in this.playerClones)
		{
			playerClone.SetLocalPlayer(new Action<OpenWindowCmd>(base.SendCommand<OpenWindowCmd>), playerInfo.PlayerUID);
		}
		// The enum name must match a case label in CutScene.StartCutScene, otherwise no character
		// appears.
		this.cutScene.StartCutScene(playerInfo.PlayerCharacter.ToString());
		this.fog.Play();
	}

	protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
	{
		base.VisualPerformNonActive(sender);
		base.GetComponent<Collider>().enabled = false;
	}
    [Header("this")]
    [SerializeField]
    private CutScene cutScene;
    [SerializeField]
    private ParticleSystem fog;
    [SerializeField]
    private PlayerClone[] playerClones;
}
