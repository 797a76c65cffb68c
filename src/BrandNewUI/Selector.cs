/*
 * Picks what the player is pointing at or standing near, and keeps the cursor, the hints and the
 * player's selected usables in step with it. A PeriodicUpdater built in OnInit runs every 0.1 s
 * from OnUpdate. With the keyboard it raycasts from the mouse to choose a cursor texture and
 * Player.ActiveUsable, then sets Player.SecondActiveUsable from an overlap sphere around the
 * player. With a gamepad only the overlap-sphere result drives Player.ActiveUsable. A child
 * Projector is reparented onto a burner or deer to mark it as a drop target while an item is
 * dragged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrandNewUI
{
	public class Selector : PlayerUIBehaviour
	{
		#region constants
		/// <summary>
		/// Seconds between selection passes; SetTarget also adds it as padding to the projector
		/// size.
		/// </summary>
		private const float UpdateInterval = 0.1f;
		#endregion constants


		/// <summary>
		/// Layers the mouse ray can hit.
		/// </summary>
		[SerializeField]
		private LayerMask m_RaycastMask;

		/// <summary>
		/// Layers gathered by the overlap sphere in FindBestCollider.
		/// </summary>
		[SerializeField]
		private LayerMask m_UsableOverlapMask;

		/// <summary>
		/// Radius of that overlap sphere, and the distance under which the mouse cursor shows the
		/// normal texture instead of its Off variant.
		/// </summary>
		[SerializeField]
		private float m_Range = 2f;

		/// <summary>
		/// Cursor textures come in pairs: the plain one when the target is near enough or usable,
		/// the Off one otherwise.
		/// </summary>
		[SerializeField]
		private Texture2D m_Cursor;
		[SerializeField]
		private Texture2D m_CursorOff;
		[SerializeField]
		private Texture2D m_Pickup;
		[SerializeField]
		private Texture2D m_PickupOff;
		[SerializeField]
		private Texture2D m_Select;
		[SerializeField]
		private Texture2D m_SelectOff;
		[SerializeField]
		private Texture2D m_Axe;
		[SerializeField]
		private Texture2D m_AxeOff;
		[SerializeField]
		private Texture2D m_Pickaxe;
		[SerializeField]
		private Texture2D m_PickaxeOff;
		[SerializeField]
		private Texture2D m_Attack;
		[SerializeField]
		private Texture2D m_AttackOff;
		[SerializeField]
		private Texture2D m_Enter;
		[SerializeField]
		private Texture2D m_EnterOff;
		[SerializeField]
		private Texture2D m_Lock;
		[SerializeField]
		private Texture2D m_LockOff;
		[SerializeField]
		private Texture2D m_Revive;
		[SerializeField]
		private Texture2D m_ReviveOff;

		private GameObject m_Target;
		private Projector m_Projector;

		/// <summary>
		/// Reused as the out parameter of the mouse raycast on every pass.
		/// </summary>
		private RaycastHit m_Hit;

		/// <summary>
		/// Reset to the default cursor at the start of each mouse pass, then overwritten by the
		/// branch that matches the hit.
		/// </summary>
		private Texture2D m_CurrentTexture;

		private PeriodicUpdater m_Updater;


		/// <summary>
		/// SetTarget and ClearTarget rely on this child Projector being found here.
		/// </summary>
		private void Awake()
		{
			m_Projector = GetComponentInChildren<Projector>();
		}

		/// <summary>
		/// Must run before OnUpdate, because m_Updater is only created here; device types other
		/// than keyboard and gamepad do nothing on a pass.
		/// </summary>
		protected override void OnInit()
		{
			MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
			m_Updater = new PeriodicUpdater(() => {
				switch (MappingController.CurrentInputDevice) {
				case InputDeviceType.Keyboard:
					UpdateMouseCursor();
					break;
				case InputDeviceType.GamePad:
					UpdateGamePadSelector();
					break;
				}
			}, UpdateInterval);
			UpdateCursorView();
		}

		/// <summary>
		/// Puts back the default cursor texture and drops the device-change subscription made in
		/// OnInit.
		/// </summary>
		protected override void OnUninit()
		{
			Cursor.SetCursor(m_Cursor, Vector2.zero, CursorMode.Auto);
			MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
		}

		/// <summary>
		/// Releases the selection owned by the other mode so that no hint stays lit. Keyboard mode
		/// turns off the overlap hint the gamepad set on ActiveUsable. Gamepad mode turns off the
		/// mouse hint and sign popup, and also the overlap hint on SecondActiveUsable.
		/// </summary>
		private void OnCurrentInputDeviceChanged()
		{
			UpdateCursorView();
			switch (MappingController.CurrentInputDevice) {
			case InputDeviceType.Keyboard:
				if (Player.ActiveUsable != null) {
					var hint = Player.ActiveUsable.GameObject.GetComponentInParent<IHint>();
					if (hint != null) {
						hint.ActivateHint(false, OwnerType.Overlap);
					}
					Player.ActiveUsable = null;
				}
				break;
			case InputDeviceType.GamePad:
				if (Player.ActiveUsable != null) {
					var hint2 = Player.ActiveUsable.GameObject.GetComponentInParent<IHint>();
					if (hint2 != null) {
						hint2.ActivateHint(false, OwnerType.Mouse);
					}
					var signPopup = Player.ActiveUsable.GameObject.GetComponent<SignPopup>();
					if (signPopup != null) {
						signPopup.MouseExit();
					}
					Player.ActiveUsable = null;
				}
				if (Player.SecondActiveUsable != null) {
					var hint3 = Player.SecondActiveUsable.GameObject.GetComponentInParent<IHint>();
					if (hint3 != null) {
						hint3.ActivateHint(false, OwnerType.Overlap);
					}
					Player.SecondActiveUsable = null;
				}
				break;
			}
		}

		/// <summary>
		/// The keyboard gets a free, visible pointer; the gamepad hides it and locks it to the
		/// screen centre.
		/// </summary>
		private void UpdateCursorView()
		{
			switch (MappingController.CurrentInputDevice) {
			case InputDeviceType.Keyboard:
				Cursor.visible = true;
				Cursor.lockState = CursorLockMode.None;
				break;
			case InputDeviceType.GamePad:
				Cursor.visible = false;
				Cursor.lockState = CursorLockMode.Locked;
				break;
			}
		}


		public void SetTarget(GameObject target)
		{
			// While the projector is on, the first target is kept until ClearTarget runs.
			if (m_Projector.enabled) {
				return;
			}
			// Enemy-layer targets are accepted only when they are the player's own creature and
			// its id contains "Deer".
			var isDeer = target.layer == LayerMask.NameToLayer("Enemy");
			if (isDeer) {
				var creature = target.GetComponent<Creature>();
				if (creature == null || !creature.id.Contains("Deer") || Player == null || Player.Creatures == null ||
				    Player.Creatures.Creature.UID != creature.uid)
				{
					return;
				}
			}

			m_Target = target;
			transform.SetParent(target.transform);
			transform.localPosition = Vector3.zero;
			Vector3 extents;
			if (target.layer == LayerMask.NameToLayer("Player")) {
				extents = target.GetComponentInParent<CharacterController>().bounds.extents;
			}
			else if (isDeer) {
				extents = target.GetComponentInChildren<SkinnedMeshRenderer>().bounds.extents;
			}
			else {
				// Mesh bounds are in the mesh's local space, unlike the controller and renderer
				// bounds above; with no MeshFilter the size falls back to padding only.
				extents = target.GetComponentInChildren<MeshFilter>()
					? target.GetComponentInChildren<MeshFilter>().mesh.bounds.extents
					: Vector3.zero;
			}
			// Worked example: with extents.x 0.5 this gives 0.5 + 0.2 + 0.1 = 0.8.
			m_Projector.orthographicSize = (extents.x + 0.2f)/1f + UpdateInterval;
			m_Projector.enabled = true;
		}

		/// <summary>
		/// Detaches the projector and resets its scale and position, so the next SetTarget starts
		/// from a clean transform.
		/// </summary>
		public void ClearTarget()
		{
			m_Target = null;
			m_Projector.enabled = false;
			transform.SetParent(null);
			transform.localScale = new Vector3(1f, 1f, 1f);
			transform.position = Vector3.zero;
		}

		public void ClearCursor()
		{
			Cursor.SetCursor(m_Cursor, Vector2.zero, CursorMode.Auto);
		}

		protected override void OnUpdate()
		{
			m_Updater.Update();
		}

		/// <summary>
		/// Item models count as pickups unless they are on the Player layer.
		/// </summary>
		private static bool IsPickupable(IObjectModel model)
		{
			return model.GetComponent<IItemModel>() != null &&
				LayerMask.NameToLayer("Player") != model.gameObject.layer;
		}

		private void UpdateMouseCursor()
		{
			m_CurrentTexture = m_Cursor;

			// While the pointer is over UI, the cursor stays at the default texture and
			// ActiveUsable is left unchanged.
			if (!EventSystem.current.IsPointerOverGameObject()) {

				IUsable usable = null;
				IObjectModel model = null;
				IUsable usableWithCollider = null;
				if (Player != null) {
					if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out m_Hit, 30, m_RaycastMask)) {
						// Distance is measured to the collider's transform position, not to the
						// hit point.
						var nearEnough = Vector3.Distance(m_Hit.collider.transform.position, Player.Position) < m_Range;
						
						model = m_Hit.collider.GetComponentInParent<IObjectModel>();
						usableWithCollider = m_Hit.collider.GetComponentInParent<IUsable>();

						// Only the first matching branch applies, so a dead wood, stone or
						// creature model falls through to the pickup, building and player checks.
						if (model == null) {
							if (usableWithCollider != null && usableWithCollider.IsEnabled) {
								if (usableWithCollider.CanBeUsedBy(Player)) {
									usable = usableWithCollider;
									m_CurrentTexture = m_Select;
								} else {
									m_CurrentTexture = m_SelectOff;
									usable = null;
								}
							} else {
								usable = null;
							}
							ClearTarget();
						}
						else if (!model.Dead && model is WoodResource) {
							m_CurrentTexture = nearEnough ? m_Axe : m_AxeOff;
						}
						else if (!model.Dead && model is StoneResource) {
							m_CurrentTexture = nearEnough ? m_Pickaxe : m_PickaxeOff;
						}
						else if (!model.Dead && (model is Creature || model is Dummy)) {
							m_CurrentTexture = nearEnough ? m_Attack : m_AttackOff;
						}
						else if (IsPickupable(model)) {
							usable = model.gameObject.GetComponentInParent<IUsable>();
							m_CurrentTexture = nearEnough ? m_Pickup : m_PickupOff;
						}
						else if (model is IBuilding && usableWithCollider != null && usableWithCollider.IsEnabled) {
							usable = usableWithCollider;
							var building = model as IBuilding;
							var popup = usableWithCollider.GameObject.GetComponent<SignPopup>();
							if (popup != null) {
								popup.MouseEnter();
							}

							if (building.IsEnterable) {
								// Workshops are always enterable; a shelter is enterable only by
								// its owner, and everyone else sees the lock cursor.
								if (building.id == "Workshop" || (building.id == "Shelter" && building.OwnerUID == Player.UID)) {
									m_CurrentTexture = nearEnough ? m_Enter : m_EnterOff;
								} else {
									m_CurrentTexture = nearEnough ? m_Lock : m_LockOff;
								}
							} else if (building.LockedForOrherPlayers && building.OwnerUID != Player.UID) {
								m_CurrentTexture = nearEnough ? m_Lock : m_LockOff;
							} else {
								m_CurrentTexture = nearEnough ? m_Select : m_SelectOff;
							}

						}
						else if (model is Player) {
							if (usableWithCollider != null && usableWithCollider.IsEnabled) {
								if (usableWithCollider.CanBeUsedBy(Player)) {
									usable = usableWithCollider;
									m_CurrentTexture = m_Revive;
								} else {
									m_CurrentTexture = m_ReviveOff;
									usable = null;
								}
							} else {
								usable = null;
							}
							ClearTarget();
						}

						// A creature with an owner becomes the usable even after the attack
						// texture was chosen, and its owner's creature names are shown.
						if (model != null && !model.Dead && model is Creature) {
							var creature = model as Creature;
							var owner = creature.Owner;
							if (owner != null) {
								usable = usableWithCollider;
								owner.Creatures.ShowName();
							}
						}
						
					}

					// Hints and sign popups are switched only when the selection changes, so they
					// are not re-fired on every pass.
					var sameUsable = Equals(Player.ActiveUsable, usable);
					if (Player.ActiveUsable != null && Player.ActiveUsable.GameObject != null && !sameUsable) {
						var hint3 = Player.ActiveUsable.GameObject.GetComponentInParent<IHint>();
						if (hint3 != null) {
							hint3.ActivateHint(false, OwnerType.Mouse);
						}
						var signPopup = Player.ActiveUsable.GameObject.GetComponent<SignPopup>();
						if (signPopup != null) {
							signPopup.MouseExit();
						}
					}

					//Select target for deer follow
					if (PlayerUIRoot.InventoryRoot.DraggedItem != null && !sameUsable) {
						var item = PlayerUIRoot.InventoryRoot.DraggedItem;
						Burner target1 = model as Burner;
						Creature target2 = model as Creature;
						var target = false;

						if (target1 != null) {
							target = target1.IsBurning && !target1.IsRoasting && !target1.IsFireplace;
						} else if (target2 != null) {
							target = item.id.Contains("Sleigh") && target2.Owner == Player && target2.id.Contains("Deer") && !target2.HasFollower;
						}
						
						if (target) {
							SetTarget(model.gameObject);
						} else {
							ClearTarget();
						}
					}
					else if (!sameUsable) {
						ClearTarget();
					}

					Player.ActiveUsable = usable;
					if (usable != null && usable.IsEnabled && usable.GameObject != null && !sameUsable) {
						var hint4 = usable.GameObject.GetComponentInParent<IHint>();
						if (hint4 != null) {
							hint4.ActivateHint(true, OwnerType.Mouse);
						}
					}
					
				}
			}

			// The cursor is applied even when the raycast hit nothing, which shows the default
			// texture.
			Cursor.SetCursor(m_CurrentTexture, Vector2.zero, CursorMode.Auto);

			// The second usable comes from the player's surroundings, independent of where the
			// mouse points.
			var nextCollider = FindBestCollider();

			IUsable nextUsable = null;
			IHint nextHint = null;

			if (nextCollider != null) {
				nextUsable = nextCollider.GetComponentInParent<IUsable>();
				nextHint = nextUsable != null ? nextUsable.GameObject.GetComponentInParent<IHint>() : null;
			}

			if (!Equals(Player.SecondActiveUsable, nextUsable)) {
				if (Player.SecondActiveUsable != null && Player.SecondActiveUsable.GameObject != null) {
					// Unlike the other lookups, this one also finds hints on inactive objects.
					var hint = Player.SecondActiveUsable.GameObject.GetComponentsInParent<IHint>(true).FirstOrDefault();
					if (hint != null) {
						hint.ActivateHint(false, OwnerType.Overlap);
					}
					var signPopup = Player.SecondActiveUsable.GameObject.GetComponent<SignPopup>();
					if (signPopup != null) {
						signPopup.MouseExit();
					}
				}
				Player.SecondActiveUsable = nextUsable;
				if (nextHint != null) {
					nextHint.ActivateHint(true, OwnerType.Overlap);
				}
			}

		}

		/// <summary>
		/// With no usable nearby, ActiveUsable is cleared. A usable that can be used replaces it.
		/// One that cannot be used is dropped only if it is the current one.
		/// </summary>
		private void UpdateGamePadSelector()
		{
			var nextCollider = FindBestCollider();

			IUsable nextUsable = null;
			IHint nextHint = null;

			bool found = false;

			if (nextCollider != null) {
				nextUsable = nextCollider.GetComponentInParent<IUsable>();
				found = (nextUsable != null) && nextUsable.IsEnabled  && nextUsable.CanBeUsedBy(Player);
				nextHint = nextUsable != null ? nextUsable.GameObject.GetComponentInParent<IHint>() : null;
			}
			
			if (nextUsable == null || found) {
				if (!Equals(Player.ActiveUsable, nextUsable)) {
					if (Player.ActiveUsable != null && Player.ActiveUsable.GameObject != null) {
						var hint = Player.ActiveUsable.GameObject.GetComponentInParent<IHint>();
						if (hint != null) {
							hint.ActivateHint(false, OwnerType.Overlap);
						}
						var signPopup = Player.ActiveUsable.GameObject.GetComponent<SignPopup>();
						if (signPopup != null) {
							signPopup.MouseExit();
						}
					}
					Player.ActiveUsable = nextUsable;
					if (Player.ActiveUsable != null && Player.ActiveUsable.IsEnabled && nextHint != null) {
						nextHint.ActivateHint(true, OwnerType.Overlap);
					}
				}
			}
			else if (nextUsable != null && !found && Equals(Player.ActiveUsable, nextUsable)) {
				if (nextHint != null && nextHint.IsActive) {
					nextHint.ActivateHint(false, OwnerType.Overlap);
				}
				Player.ActiveUsable = null;
			}
		}
		private Collider FindBestCollider()
		{
			// At most 11 colliders are considered per pass.
			var colliders = new Collider[11];
			Physics.OverlapSphereNonAlloc(Player.transform.position, m_Range, colliders, m_UsableOverlapMask);

			var priorityDict = new Dictionary<Collider, float>();

			// Only the collider on the player's own GameObject is excluded; each remaining
			// collider must belong to an enabled usable the player can use.
			foreach (var collider in colliders.Where(c => c != null && c.gameObject != Player.gameObject)) {
				var usable = collider.GetComponentInParent<IUsable>();
				if (usable != null && usable.IsEnabled && usable.CanBeUsedBy(Player)) {
					priorityDict.Add(collider, 0);
				}
			}

			int order = 0;
			// First pass adds each collider's distance rank: 0 for the nearest, 1 for the next,
			// and so on.
			foreach (var collider in priorityDict.Keys.OrderBy(c => (c.ClosestPoint(Player.transform.position) - Player.transform.position).sqrMagnitude)) {
				priorityDict[collider] += order;
				order++;
			}

			order = 0;
			// Second pass adds 1.1 times the rank by horizontal angle from the player's facing,
			// breaking angle ties by distance rank. Example: A is nearest (0) but second by angle
			// (1.1), total 1.1; B is second nearest (1) but straight ahead (0), total 1.0, so B
			// wins.
			foreach (var collider in priorityDict.Keys.OrderBy(c =>
				Vector3.Angle(Vector3.ProjectOnPlane(c.ClosestPoint(Player.transform.position) - Player.transform.position, Vector3.up), Player.transform.forward)).ThenBy(x => priorityDict[x])) {
				priorityDict[collider] += order*1.1f;
				order++;
			}

			// Lowest score wins; with no candidates, FirstOrDefault yields a default pair whose
			// Key is null.
			var bestCollider = priorityDict.OrderBy(kvp => kvp.Value).FirstOrDefault().Key;
			return bestCollider;
		}

	}
}
