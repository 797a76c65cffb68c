/*
 * Turns a weapon's collider into a hit volume for one swing. Active arms or disarms it.
 * OnTriggerEnter filters each overlapping object, passes valid targets to the owning actor's Hit,
 * and reports kills to analytics and achievement counters. Owner, Collider and Item are looked up
 * lazily in the hierarchy and cached. Each Active call resets the per-swing state, so a target is
 * hit at most once between two calls.
 */
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;

public class AttackTrigger : MonoBehaviour
{
	protected Collider Collider
	{
		get
		{
			// Unity's overloaded == treats a destroyed collider as null, so the lookup runs again
			// if the cached one was destroyed.
			if (!(m_Collider == null))
			{
				return m_Collider;
			}
			return m_Collider = GetComponent<Collider>();
		}
	}

	protected Item Item
	{
		get
		{
			if (m_Item == null)
			{
				ItemModelFake component = GetComponent<ItemModelFake>();
				// Stays null when there is no ItemModelFake, and a null result is looked up again
				// on the next access.
				m_Item = (component != null) ? component.Item : null;
			}
			return m_Item;
		}
	}

	protected IActor Owner
	{
		get
		{
			if (m_Owner != null)
			{
				return m_Owner;
			}
			return m_Owner = GetComponentInParent<IActor>();
		}
	}

	protected virtual void Start()
	{
		Active(false, false);
	}

	public virtual void Active(bool active, bool strong = false)
	{
		if (active)
		{
			// Recorded only on activation. A collider that was already a trigger keeps its
			// isTrigger value, while a solid collider is a trigger only while the weapon is armed.
			m_WasTrigger = Collider.isTrigger;
		}
		Collider.enabled = active;
		if (!m_WasTrigger)
		{
			Collider.isTrigger = active;
		}
		m_IsActive = active;
		m_IsStrong = strong;
		m_Receivers.Clear();
		m_CreatureWasHitted = false;
		m_BaseResWasHitted = false;
	}

	private void OnTriggerEnter(Collider other)
	{
		// Colliders carrying AIDetection, PlayerDetection or EffectAura are ignored before any
		// target lookup.
		if (!m_IsActive || other.GetComponent<AIDetection>() != null || other.GetComponent<PlayerDetection>() != null || other.GetComponent<EffectAura>() != null)
		{
			return;
		}
		IObjectModel componentInParent = other.GetComponentInParent<IObjectModel>();
		// Items, buildings and burners count only on the Enemy layer. The owner, dead objects and
		// anything already hit this swing are skipped.
		if (componentInParent == null || m_Receivers.Contains(componentInParent) || componentInParent == Owner || componentInParent.Dead || (componentInParent is IItemModel && !componentInParent.IsLayer("Enemy")) || (componentInParent is Building && !componentInParent.IsLayer("Enemy")) || (componentInParent is Burner && !componentInParent.IsLayer("Enemy")))
		{
			return;
		}
		Player player = Owner.Locator.ObjectCreator.Get<Player>(Owner.uid);
		if (player != null && componentInParent is Creature && !player.Creatures.FriendlyFire && (uint)(componentInParent as Creature).OwnerUID == Owner.uid)
		{
			return;
		}
		// At most one base resource and one creature per swing: a swing through two creatures hits
		// only the first.
		if (componentInParent is IBaseResource && m_BaseResWasHitted)
		{
			return;
		}
		if (componentInParent is Creature && m_CreatureWasHitted)
		{
			return;
		}
		// With both flags set, only targets that are neither creatures nor base resources reach
		// this point. Such a target disarms the trigger but is still processed below.
		if (m_CreatureWasHitted && m_BaseResWasHitted)
		{
			m_IsActive = false;
			Collider.enabled = false;
		}
		// The flags are set before the player friendly-fire and wall checks, so a target stopped
		// by those still uses up this swing's creature or resource slot.
		if (componentInParent is IBaseResource)
		{
			m_BaseResWasHitted = true;
		}
		if (componentInParent is Creature)
		{
			m_CreatureWasHitted = true;
		}
		if (componentInParent is Player && player != null && !player.Locator.GameInfo.FriendlyFire)
		{
			return;
		}
		if (HitTheWall.Check(player?.transform, componentInParent?.transform, 3f))
		{
			return;
		}
		// The third argument is true only when an item is held and its id is not "HandStone".
		Owner.Hit(componentInParent, base.transform.position, Item != null && Item.id != "HandStone", m_IsStrong);
		if (player != null && componentInParent is IActor)
		{
			if (m_IsStrong)
			{
				CameraMovement.instance.CameraShake.Shake(0.15f, 0.4f);
			}
			else
			{
				CameraMovement.instance.CameraShake.Shake(0.07f, 0.3f);
			}
		}
		m_Receivers.Add(componentInParent);
		if (!componentInParent.Dead)
		{
			return;
		}
		// Kill reporting runs only when this hit left the target dead, and player is passed even
		// when it is null.
		if (componentInParent.gameObject.layer == LayerMask.NameToLayer("Player"))
		{
			MainAnalytic.KilledPlayer(player);
		}
		if (componentInParent.gameObject.CompareTag("Enemy"))
		{
			MainAnalytic.KilledMonster(player, componentInParent.id);
			if (player != null)
			{
				IncreaseAchievementCounterById(player, componentInParent.id);
			}
		}
	}

	/// <summary>
	/// Every animal kill also adds to ANIMALSKILLED: "Wolf2" adds 1 to WOLF and 1 to ANIMALSKILLED.
	/// Zombie ids add only to ZOMBIE, and unlisted ids only log an error.
	/// </summary>
	private void IncreaseAchievementCounterById(Player player, string id)
	{
		switch (id)
		{
		case "WolfLeader":
			player.SteamAchievements.UpdateCounter(AchievementType.WOLFLEADER, 1, AchievementUpdateType.Increase);
			player.SteamAchievements.UpdateCounter(AchievementType.ANIMALSKILLED, 1, AchievementUpdateType.Increase);
			break;
		case "Wolf":
		case "Wolf2":
			player.SteamAchievements.UpdateCounter(AchievementType.WOLF, 1, AchievementUpdateType.Increase);
			player.SteamAchievements.UpdateCounter(AchievementType.ANIMALSKILLED, 1, AchievementUpdateType.Increase);
			break;
		case "WolfMutant":
			player.SteamAchievements.UpdateCounter(AchievementType.MUTANTWOLF, 1, AchievementUpdateType.Increase);
			player.SteamAchievements.UpdateCounter(AchievementType.ANIMALSKILLED, 1, AchievementUpdateType.Increase);
			break;
		case "BearMutant":
			player.SteamAchievements.UpdateCounter(AchievementType.MUTANTBEAR, 1, AchievementUpdateType.Increase);
			player.SteamAchievements.UpdateCounter(AchievementType.ANIMALSKILLED, 1, AchievementUpdateType.Increase);
			break;
		case "Bear":
		case "Rabbit":
		case "Deer":
		case "Deer2":
		case "Boar":
			player.SteamAchievements.UpdateCounter(AchievementType.ANIMALSKILLED, 1, AchievementUpdateType.Increase);
			break;
		case "HubMutant":
		case "Mutant":
		case "FirstZombie":
		case "SecondZombie":
		case "WomanZombie":
			player.SteamAchievements.UpdateCounter(AchievementType.ZOMBIE, 1, AchievementUpdateType.Increase);
			break;
		default:
			Debug.LogError("Unknown enemy id: " + id);
			break;
		}
	}

	protected List<IObjectModel> m_Receivers = new List<IObjectModel>();

	protected bool m_IsActive;

	private bool m_IsStrong;

	private bool m_CreatureWasHitted;

	private bool m_BaseResWasHitted;

	private Collider m_Collider;

	private Item m_Item;

	private IActor m_Owner;

	private bool m_WasTrigger;
}
