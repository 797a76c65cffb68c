/*
 * Snowdrift terminal melted by heat. A living player who enters gets the m_MindID thought. A
 * player standing inside with a listed heat effect moves it to NonActive and performs it, and that
 * perform plays the melt animation and then removes the object.
 */
using KeyValueStorage;
using NetObjects;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SnowdriftTrigger : Terminal
{
    [SerializeField, Tooltip("Length of delete animation")]
    private float m_SecondsToDelete = 6.5f;

    [SerializeField]
	private List<string> m_HeatEffects;
	[SerializeField]
	private string m_MindID;

	private void OnTriggerEnter(Collider other)
	{
		if (!HasAuthority)
		{
			return;
		}

		// An empty or unset mind ID turns the entry thought off.
		if (string.IsNullOrEmpty(m_MindID))
		{
			return;
		}

		Player player = other.GetComponent<Player>();

		if (player == null || player.Dead)
		{
			return;
		}

		player.MindSystem.Think(m_MindID, player);
	}

	/// <summary>
	/// A player with any listed heat effect inside melts the snow once; once melted, later
	/// frames and further matching effects are ignored.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
		if (!HasAuthority)
		{
			return;
		}
		if (Data.State == TerminalState.NonActive)
		{
			return;
		}
		Player player = other.gameObject.GetComponent<Player>();
		if (player == null)
		{
			return;
		}

		IEnumerator<string> effectEnumerator = m_HeatEffects.GetEnumerator();

		while (effectEnumerator.MoveNext())
		{
			string effect = effectEnumerator.Current;

			if (player.Effects.Any(e => e.Id == effect))
			{
				// The state is set before the perform, so the NonActive perform path runs.
				AuthSetState(TerminalState.NonActive);
				AuthPerform(player.UID);
				break;
			}
		}
	}

	protected override void VisualPerformNonActive(UID sender)
	{
		base.VisualPerformNonActive(sender);
		StartCoroutine(RemoveSnow());
	}

	/// <summary>
	/// Example: with the default 6.5 s, the object is removed 6.5 s after the HeatEffect trigger is
	/// set.
	/// </summary>
	private IEnumerator RemoveSnow() 
	{
		GetComponentInChildren<Animator>().SetTrigger("HeatEffect");
		yield return new WaitForSeconds(m_SecondsToDelete);
		Remove();
	}

	protected override void PostDeserialize()
	{
		base.PostDeserialize();
		// A drift saved as melted is removed at once, without playing the animation.
		if(Data.State == TerminalState.NonActive)
		{
			Remove();
		}
	}
}
