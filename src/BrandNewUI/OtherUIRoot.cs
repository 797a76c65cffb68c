/*
 * Attaches world-space UI to networked objects as they appear, both those already known to
 * Locator.ObjectCreator at init and those it reports later through ObjectInitialized. For each
 * object, TryAddUI reads all of its components into one reused list and checks that list for
 * marker types. Matches cause a hint-creator component to be added to the object, or a UI prefab
 * to be instantiated under this root and tied to the object through TransformLinker. Every creator
 * gets its prefabs before Init and receives the same player, mapping controller, locator and
 * PlayerUIRoot as this root. The order of the type checks sets which kind wins when an object
 * carries several.
 */
using System.Collections.Generic;
using NetObjects;
using UnityEngine;

namespace BrandNewUI
{
	public class OtherUIRoot : PlayerUIBehaviour
	{
		/// <summary>
		/// Hint prefabs: m_UIHintPrefab serves most creators, while burners and trap-tagged
		/// buildables get their own. The popup-root and popup prefabs go to every creator.
		/// </summary>
		[Header("Hints")]
		[SerializeField]
		private UIHint m_UIHintPrefab;
		[SerializeField]
		private BurnerHint m_BurnerHintPrefab;
		[SerializeField]
		private UIHint m_TrapHintPrefab;
		[SerializeField]
		private HintForUsableWithItem m_UsableWithItemHintPrefab;
		[SerializeField]
		private HintsWithPopupRoot m_HintsWithPopupRootPrefab;
		[SerializeField]
		private PopupMessage m_PopupPrefab;
		/// <summary>
		/// Templates instantiated once per matching object and parented to this root's transform,
		/// not to the object.
		/// </summary>
		[SerializeField]
		[Header("Other UI's")]
		private OtherPlayersUI m_OtherPlayerUI;
		[SerializeField]
		private CreatureUI m_CreatureUI;
		[SerializeField]
		private BurnerUI m_BurnerUI;
		/// <summary>
		/// Upward offsets passed to TransformLinker.Link: 2.5 units for remote players, 1.5 for
		/// creatures and 1 for burners.
		/// </summary>
		private readonly Vector3 m_PlayerLinkOffset = new Vector3(0f, 2.5f, 0f);
		private readonly Vector3 m_CreatureLinkOffset = new Vector3(0f, 1.5f, 0f);
		private readonly Vector3 m_BurnerLinkOffset = new Vector3(0f, 1f, 0f);
		/// <summary>
		/// Shared scratch list, refilled at the start of every TryAddUI call; GetComponentFromCache
		/// reads whatever the last call left in it.
		/// </summary>
		private List<MonoBehaviour> m_ComponentsCache = new List<MonoBehaviour>();
		/// <summary>
		/// Subscribing before walking the existing objects covers objects already present as well
		/// as those initialized later.
		/// </summary>
		protected override void OnInit()
		{
			Locator.ObjectCreator.ObjectInitialized += TryAddUI;
			foreach (NetIdentity item in Locator.ObjectCreator)
			{
				TryAddUI(item);
			}
		}

		protected override void OnUpdate()
		{
		}

		/// <summary>
		/// Only the subscription is removed here; creators and UI instances already added stay in
		/// place.
		/// </summary>
		protected override void OnUninit()
		{
			Locator.ObjectCreator.ObjectInitialized -= TryAddUI;
		}

		/// <summary>
		/// Linear scan that returns the first cached component assignable to T, or null if none is.
		/// The cast goes through object because T is constrained only to class, which lets
		/// interfaces such as ISimpleHintOwner be looked up.
		/// </summary>
		private T GetComponentFromCache<T>() where T : class
		{
			for (int i = 0; i < m_ComponentsCache.Count; i++)
			{
				if (m_ComponentsCache[i] is T)
				{
					return (T)(object)m_ComponentsCache[i];
				}
			}
			return null;
		}

		private void TryAddUI(NetIdentity netIdentity)
		{
			if (netIdentity == null)
			{
				return;
			}
			// The list is cleared before GetComponents refills it with every component on this
			// object.
			m_ComponentsCache.Clear();
			netIdentity.GetComponents(m_ComponentsCache);
			// These two owner checks do not depend on each other or on the chain below, so one
			// object can get both creators and still receive more UI further down.
			if (GetComponentFromCache<IUsableWithItemHintOwner>() != null)
			{
				UsableWithItemHintCreator usableWithItemHintCreator = netIdentity.gameObject.AddComponent<UsableWithItemHintCreator>();
				usableWithItemHintCreator.SetPrefabs(m_UsableWithItemHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
				usableWithItemHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
			}
			if (GetComponentFromCache<ISimpleHintOwner>() != null)
			{
				SimpleHintCreator simpleHintCreator = netIdentity.gameObject.AddComponent<SimpleHintCreator>();
				simpleHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
				simpleHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
			}
			// Creatures get a CreatureUI and no other creator from the chain below.
			Creature componentFromCache = GetComponentFromCache<Creature>();
			if (componentFromCache != null)
			{
				CreatureUI creatureUI = Object.Instantiate(m_CreatureUI, base.transform);
				creatureUI.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
				creatureUI.SetCreature(componentFromCache);
				// An empty child at the creature's origin is created for the UI to link to, so the
				// 1.5 offset is measured from that child.
				GameObject gameObject = new GameObject("CreatureHintCreatorRoot");
				gameObject.transform.SetParent(componentFromCache.transform);
				gameObject.transform.localPosition = Vector3.zero;
				TransformLinker.Link(creatureUI, gameObject.transform, m_CreatureLinkOffset);
			}
			else
			{
				Player componentFromCache2 = GetComponentFromCache<Player>();
				// The local player fails this test and falls through to the later checks like any
				// other object.
				if (componentFromCache2 != null && !componentFromCache2.Equals(base.Player))
				{
					OtherPlayersUI otherPlayersUI = Object.Instantiate(m_OtherPlayerUI, base.transform);
					otherPlayersUI.RemotePlayer = componentFromCache2;
					otherPlayersUI.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					// The UI is linked to the remote player's first child rather than its root
					// transform, so the player transform must have at least one child.
					TransformLinker.Link(otherPlayersUI, componentFromCache2.transform.GetChild(0), m_PlayerLinkOffset);
					RevivePlayerHintCreator revivePlayerHintCreator = netIdentity.gameObject.AddComponent<RevivePlayerHintCreator>();
					revivePlayerHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
					revivePlayerHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
				}
				else
				{
					// A buildable counts as a trap only through its "Trap" tag; it then uses
					// m_TrapHintPrefab. An untagged buildable continues on to the IItemModel check
					// and the checks after it.
					IBuildable result = GetComponentFromCache<IBuildable>();
					if (result != null && result.gameObject.CompareTag("Trap"))
					{
						ItemModelHintCreator itemModelHintCreator = netIdentity.gameObject.AddComponent<ItemModelHintCreator>();
						itemModelHintCreator.SetPrefabs(m_TrapHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						itemModelHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
						// The returns in this group skip the second chain, so traps, item models
						// and doors get exactly one creator from here.
						return;
					}
					else if (GetComponentFromCache<IItemModel>() != null)
					{
						ItemModelHintCreator itemModelHintCreator2 = netIdentity.gameObject.AddComponent<ItemModelHintCreator>();
						itemModelHintCreator2.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						itemModelHintCreator2.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
						return;
					}
					else if (GetComponentFromCache<Door>() != null)
					{
						DoorHintCreator doorHintCreator = netIdentity.gameObject.AddComponent<DoorHintCreator>();
						doorHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						doorHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
						return;
					}
					else if (GetComponentFromCache<ScrapSourceTerminal>() != null)
					{
						ScrapTerminalUIController scrapTerminalUIController = netIdentity.gameObject.AddComponent<ScrapTerminalUIController>();
						scrapTerminalUIController.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					if (GetComponentFromCache<SnowPileTerminal>() != null)
					{
						SnowPileHintCreator snowPileHintCreator = netIdentity.gameObject.AddComponent<SnowPileHintCreator>();
						snowPileHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						snowPileHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					else if (GetComponentFromCache<ScrapSourceTerminal>() != null)
					{
						ScrapTerminalHintCreator scrapTerminalHintCreator = netIdentity.gameObject.AddComponent<ScrapTerminalHintCreator>();
						scrapTerminalHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						scrapTerminalHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					else if (GetComponentFromCache<CompleteTutorialStep>() != null)
					{
						ChestWithTentsHintCreator chestWithTentsHintCreator = netIdentity.gameObject.AddComponent<ChestWithTentsHintCreator>();
						chestWithTentsHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						chestWithTentsHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					else if (GetComponentFromCache<ITerminal>() != null)
					{
						TerminalHintCreator terminalHintCreator = netIdentity.gameObject.AddComponent<TerminalHintCreator>();
						terminalHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						terminalHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					else if (GetComponentFromCache<FetchQuestBubblesTrigger>() != null)
					{
						TerminalHintCreator terminalHintCreator2 = netIdentity.gameObject.AddComponent<TerminalHintCreator>();
						terminalHintCreator2.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						terminalHintCreator2.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					else if (GetComponentFromCache<Gardener>() != null)
					{
						GardenerHintCreator gardenerHintCreator = netIdentity.gameObject.AddComponent<GardenerHintCreator>();
						gardenerHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						gardenerHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					else if (GetComponentFromCache<Plants>() != null)
					{
						PlantHintCreator plantHintCreator = netIdentity.gameObject.AddComponent<PlantHintCreator>();
						plantHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						plantHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					else if (netIdentity.gameObject.GetComponent<ClickTeleporter>() != null)
					{
						ClickTeleporterHintCreator clickTeleporterHintCreator = netIdentity.gameObject.AddComponent<ClickTeleporterHintCreator>();
						clickTeleporterHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
						clickTeleporterHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
					}
					else
					{
						Burner componentFromCache3 = GetComponentFromCache<Burner>();
						if (componentFromCache3 != null)
						{
							// Fireplaces get neither the burner UI nor a hint creator. Because
							// they sit in this branch, they also never reach the IBuilding check.
							if (!componentFromCache3.IsFireplace)
							{
								BurnerUI burnerUI = Object.Instantiate(m_BurnerUI, base.transform);
								burnerUI.Init(componentFromCache3);
								TransformLinker.Link(burnerUI, componentFromCache3.transform, m_BurnerLinkOffset);
								BurnerHintCreator burnerHintCreator = netIdentity.gameObject.AddComponent<BurnerHintCreator>();
								burnerHintCreator.SetPrefabs(m_BurnerHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
								// The hint creator is handed its burner UI before Init, the same
								// place where the other creators receive their settings.
								burnerHintCreator.BurnerUI = burnerUI;
								burnerHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
							}
						}
						else if (GetComponentFromCache<IBuilding>() != null)
						{
							BuildingHintCreator buildingHintCreator = netIdentity.gameObject.AddComponent<BuildingHintCreator>();
							buildingHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
							buildingHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
						}
						else if (GetComponentFromCache<SideQuest4.LauraSpeaker>() != null)
						{
							LauraSpeakerHintCreator lauraSpeakerHintCreator = netIdentity.gameObject.AddComponent<LauraSpeakerHintCreator>();
							lauraSpeakerHintCreator.SetPrefabs(m_UIHintPrefab, m_HintsWithPopupRootPrefab, m_PopupPrefab);
							lauraSpeakerHintCreator.Init(base.Player, base.MappingController, Locator, PlayerUIRoot);
						}
					}
				}
			}
		}
	}
}
