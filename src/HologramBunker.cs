/*
 * Trigger volume that moves players between an inside environment and the outside one. Entering
 * stops the player's breath effect. For a player this client has authority over, entering also
 * switches the environment to Bunker or Hawaii according to m_Environment and tells its creatures
 * to enter the bunker, and leaving reverses both. SetEnviroment changes the inside mode and
 * applies it at once to authority players already inside the box.
 */
using UnityEngine;

public class HologramBunker : MonoBehaviour
{
	private HologramEnvironment m_Environment;

	private BoxCollider m_BoxCollider;

	/// <summary>
	/// Fetches the BoxCollider on first use and caches it for later calls.
	/// </summary>
	private BoxCollider BoxCollider
	{
		get
		{
			if (!(m_BoxCollider != null))
			{
				return m_BoxCollider = GetComponent<BoxCollider>();
			}
			return m_BoxCollider;
		}
	}

	public void OnTriggerEnter(Collider other)
	{
		Player component = other.GetComponent<Player>();
		if (!(component != null))
		{
			return;
		}
		component.breath.Stop();
		// The breath effect changes for every player, but environment and creature changes are
		// made only where this client has authority over the player.
		if (component.HasAuthority)
		{
			switch (m_Environment)
			{
			case HologramEnvironment.Bunker:
				component.AuthChangeEnvironment(PlayerEnv.Bunker);
				break;
			case HologramEnvironment.Hawaii:
				component.AuthChangeEnvironment(PlayerEnv.Hawaii);
				break;
			}
			PlayerCreatures creatures = component.Creatures;
			if (creatures != null)
			{
				creatures.EnterBunker();
			}
		}
	}

	public void OnTriggerExit(Collider other)
	{
		Player component = other.GetComponent<Player>();
		if (!(component != null))
		{
			return;
		}
		component.breath.Play();
		if (component.HasAuthority)
		{
			component.AuthChangeEnvironment(PlayerEnv.Outside);
			PlayerCreatures creatures = component.Creatures;
			if (creatures != null)
			{
				creatures.LeaveBunker();
			}
		}
	}

	public void SetEnviroment(HologramEnvironment environment)
	{
		// Setting the same value again is a no-op, so players inside are only re-updated on a real
		// change.
		if (environment != m_Environment)
		{
			m_Environment = environment;
			UpdatePlayersEnvironment();
		}
	}

	private void UpdatePlayersEnvironment()
	{
		// OverlapBox takes half extents, hence size / 2; the box is centred on the transform with
		// no rotation.
		Collider[] array = Physics.OverlapBox(base.transform.position, BoxCollider.size / 2f, Quaternion.identity, 1 << LayerMask.NameToLayer("Player"));
		foreach (Collider collider in array)
		{
			Player component = collider.GetComponent<Player>();
			if (!(component == null) && component.HasAuthority)
			{
				switch (m_Environment)
				{
				case HologramEnvironment.Bunker:
					component.AuthChangeEnvironment(PlayerEnv.Bunker);
					break;
				case HologramEnvironment.Hawaii:
					component.AuthChangeEnvironment(PlayerEnv.Hawaii);
					break;
				}
			}
		}
	}
}
