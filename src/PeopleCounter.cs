/*
 * Networked counter, shown on a TextMesh, that tracks players crossing a trigger collider. On the
 * authority, entering records the player's signed offset along the collider's right axis. Exiting
 * on the other side increments or decrements Data.Count, updates the text, plays a beep, sends
 * PeopleCountedRpc (whose handler blinks the light for 0.1 s) and marks the data dirty. Other
 * peers refresh their text in PostDeserialize.
 */
using System.Collections;
using NetObjects;
using UnityEngine;
using System.Collections.Generic;
using Transport;

public class PeopleCounter : NetBehaviour<PeopleCounterData>
{
	/// <summary>
	/// A single cached wait is reused by every Blink.
	/// </summary>
	readonly WaitForSeconds m_Waiter = new WaitForSeconds(0.1f);
	TextMesh m_Text;
	Sound m_Sound;
	Dictionary<Player, float> m_EnteredPlayers = new Dictionary<Player, float>();

	[SerializeField]
	PeopleCounterCollider m_Collider;
	[SerializeField]
	Light m_Light;

	public override void CreateInitialData()
	{
		base.CreateInitialData();
		this.Data.Count = 808;
		SetDirty();
	}

	void Start()
	{
		m_Light.enabled = false;
		m_Text = GetComponent<TextMesh>();
		m_Sound = GetComponent<Sound>();
	}

	protected override void PostDeserialize()
	{
		base.PostDeserialize();
		m_Text.text = string.Format(" {0} ", this.Data.Count);
	}

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		this.Identity.RegisterRPCHandler((PeopleCountedRpc rpc) => StartCoroutine(Blink()));

		m_Collider.PlayerEntered += OnPlayerEntered;
		m_Collider.PlayerExited += OnPlayerExited;
	}

	void OnDestroy()
	{
		m_Collider.PlayerEntered -= OnPlayerEntered;
		m_Collider.PlayerExited -= OnPlayerExited;
	}

	void OnPlayerExited(Player p)
	{
		if(!HasAuthority || !m_EnteredPlayers.ContainsKey(p))
			return;
		
		// The offset is signed along the right axis. For example, entering at -0.4 and leaving at
		// 0.3 counts +1. Leaving on the same side as the entry returns early and keeps the entry
		// record.
		var position = Vector3.Dot(p.Position - m_Collider.transform.position, m_Collider.transform.right);
		if (position >= 0 && m_EnteredPlayers[p] < 0)
			this.Data.Count++;
		else if (position < 0 && m_EnteredPlayers[p] >= 0)
			this.Data.Count--;
		else
			return;
		
		m_EnteredPlayers.Remove(p);
		m_Text.text = string.Format(" {0} ", this.Data.Count);
		m_Sound.CmdPlay("minibeep", 10f, true);
		this.SendRpc(new PeopleCountedRpc(), true, Channel.ReliableSequenced);
		SetDirty();
	}

	void OnPlayerEntered(Player p)
	{
		if(HasAuthority)
			m_EnteredPlayers[p] = Vector3.Dot(p.Position - m_Collider.transform.position, m_Collider.transform.right);
	}

	IEnumerator Blink()
	{
		m_Light.enabled = true;
		yield return m_Waiter;
		m_Light.enabled = false;
	}
}
