/*
 * Places a preview building when the player's buildings enter building state. The preview is moved
 * each frame to a checked spot near the aim point, and its placement is validated. Input is routed
 * through three mapping sets: build (Accept and LeftAction place it), cancel (Back, keyboard
 * RightAction, Drop), and stub (blocks Back, RightAction and Drop while the build process runs).
 * The callbacks given to AuthStartBuildingProcess swap these sets and close the state. Every set
 * is registered through RegisterMapping, so OnUninit can remove whatever is still registered.
 */
using NetObjects;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace BrandNewUI
{
  public class PlayerBuildingUIController : PlayerUIBehaviour
  {
    private bool m_BuildingStateIsActive;
    [SerializeField]
    private List<FakeBuildable> m_FakeBuildablePrefabs;
    [SerializeField]
    private FakeBuildingHint m_FakeBuildingHint;
    private PlayerBuildings m_PlayerBuildings;
    private FakeBuildable FakeBuilding;
    private LayerMask m_GroundMask;
    private LayerMask m_OverlapMask;
    private LayerMask m_BuildingOverlapMask;
    /// <summary>
    /// Mirrors the sets this controller has registered with MappingController; it is kept in step
    /// only by RegisterMapping and UnregisterMapping.
    /// </summary>
    private List<MappingSet> m_RegisteredMappings = new List<MappingSet>();

    public event System.Action<bool> BuildingStateActivateChanged = a => { };

    public bool BuildingStateIsActive
    {
      get
      {
        return this.m_BuildingStateIsActive;
      }
      private set
      {
        this.m_BuildingStateIsActive = value;
        // Raised on every set, even when the value doesn't change.
        this.BuildingStateActivateChanged(value);
      }
    }

    protected override void OnInit()
    {
      this.m_PlayerBuildings = this.Player.Buildings;
      this.m_PlayerBuildings.EnterToBuildingState += new System.Action<string, System.Action>(this.OnEnterToBuildingState);
      this.m_GroundMask = (LayerMask) LayerMask.GetMask("Ground", "Underground", "Terrain", "Obstacle", "Default");
      this.m_OverlapMask = (LayerMask) LayerMask.GetMask("Player", "Enemy", "Usable", "Building", "Trap", "Resource", "Obstacle", "QuestUsable", "Default");
      this.m_BuildingOverlapMask = (LayerMask) LayerMask.GetMask("Player", "Enemy", "Usable", "Building", "Trap", "Resource", "Obstacle", "QuestUsable", "Underground", "Default");
    }

    protected override void OnUninit()
    {
      this.m_PlayerBuildings.EnterToBuildingState -= new System.Action<string, System.Action>(this.OnEnterToBuildingState);
      // UnregisterMapping removes from the list, so a copy of it is walked instead.
      this.m_RegisteredMappings.ToList<MappingSet>().ForEach(new System.Action<MappingSet>(this.UnregisterMapping));
    }

    protected override void OnUpdate()
    {
      this.UpdateFakeBuildingPosition();
    }

    private void RegisterMapping(MappingSet mapping)
    {
      this.m_RegisteredMappings.Add(mapping);
      this.MappingController.RegisterMapping(mapping);
    }

    private void UnregisterMapping(MappingSet mapping)
    {
      this.m_RegisteredMappings.Remove(mapping);
      this.MappingController.UnregisterMapping(mapping);
    }

    private void OnEnterToBuildingState(string buildingID, System.Action BuildingStateClosed)
    {
      // A second request is ignored while a preview exists or the state is active.
      if (FakeBuilding != null || BuildingStateIsActive)
        return;
      this.FakeBuilding = Object.Instantiate<FakeBuildable>(this.GetFakeBuldingPrefabByID(buildingID));
      if (FakeBuilding == null)
        throw new System.Exception("Building object doesn't exists");
      FakeBuildingHint label = Object.Instantiate<FakeBuildingHint>(this.m_FakeBuildingHint, this.PlayerUIRoot.OtherUIRoot.transform);
      label.Init(this.Player, this.MappingController, this.Locator, this.PlayerUIRoot);
      // Keeps the hint label 2 units above the preview.
      TransformLinker.Link(label, this.FakeBuilding.transform, Vector3.up * 2f, true, false);
      PlayerBuildingData byId = null;
      if (this.Player.Buildings.IsUnique(buildingID))
        byId = this.m_PlayerBuildings.GetById(buildingID);
      // Only unique buildings preview their current level. For example, level 3 gives view index
      // 2; new or non-unique ones use 0.
      this.FakeBuilding.PrepareView(byId != null ? byId.Level - 1 : 0);
      // Starts facing opposite to the player's yaw.
      this.FakeBuilding.transform.eulerAngles = Vector3.up * (this.Player.transform.eulerAngles.y + 180f);
      // Declared before the lambdas so they can capture the sets assigned further down; the
      // lambdas run only after all three are built.
      MappingSet buildMappings = null;
      MappingSet cancelMappings = null;
      MappingSet stubMappings = null;
      System.Action<InputKeyActionType> onLeftClick = type =>
      {
        // Placement is accepted only on key down and only when the last position check marked the
        // preview correct.
        if (type != InputKeyActionType.Down || !this.FakeBuilding.IsCorrect)
          return;
        // Position and rotation are captured before the preview is destroyed below.
        Vector3 position = this.FakeBuilding.transform.position;
        Quaternion rotation = this.FakeBuilding.transform.rotation;
        this.UnregisterMapping(buildMappings);
        this.UnregisterMapping(cancelMappings);
        // The build and cancel sets are swapped for the stub set, so Back, RightAction and Drop do
        // nothing during the process.
        this.RegisterMapping(stubMappings);
        this.Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.BuildAccept, buildingID));
        // The callbacks, in order: re-register cancel; unregister cancel, close the state and
        // report the Build quest and BuildComplete tutorial events; unregister stub; unregister
        // stub and close the state.
        this.m_PlayerBuildings.AuthStartBuildingProcess(buildingID, position, rotation, () => this.RegisterMapping(cancelMappings), () =>
        {
          this.UnregisterMapping(cancelMappings);
          this.BuildingStateIsActive = false;
          BuildingStateClosed();
          this.Player.QuestSystem.NotifyEvent(new QuestEvent.Build(buildingID));
          this.Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.BuildComplete, buildingID));
        }, () => this.UnregisterMapping(stubMappings), () =>
        {
          this.UnregisterMapping(stubMappings);
          this.BuildingStateIsActive = false;
          BuildingStateClosed();
        });
        if (!(this.FakeBuilding != null))
          return;
        TransformLinker.RemoveLink(this.FakeBuilding.transform);
        Object.Destroy(this.FakeBuilding.gameObject);
        this.FakeBuilding = null;
      };
      System.Action<InputKeyActionType> OnCancel = type =>
      {
        if (type != InputKeyActionType.Down)
          return;
        // The cancel is wrapped in TryTransactionWithSelfSimple. The preview is then removed, both
        // sets are dropped and the state closes, whether or not a build was in progress.
        this.m_PlayerBuildings.TryTransactionWithSelfSimple(() => this.m_PlayerBuildings.AuthCancelBuildingProcess());
        if (this.FakeBuilding != null)
        {
          TransformLinker.RemoveLink(this.FakeBuilding.transform);
          Object.Destroy(this.FakeBuilding.gameObject);
          this.FakeBuilding = null;
        }
        this.UnregisterMapping(buildMappings);
        this.UnregisterMapping(cancelMappings);
        this.BuildingStateIsActive = false;
        BuildingStateClosed();
        this.Player.NewTutorial.AuthNotifyEvent(new TutorialEvent(TutorialEventType.BackAction, "BuildingProcess"));
      };
      buildMappings = new MappingSet("PlayerBuildingUI_Build", new Dictionary<InputAction, System.Action<InputKeyActionType>>()
      {
        {
          InputAction.Accept,
          onLeftClick
        },
        {
          InputAction.LeftAction,
          onLeftClick
        }
      });
      cancelMappings = new MappingSet("PlayerBuildingUI_Cancel", new Dictionary<InputAction, System.Action<InputKeyActionType>>()
      {
        {
          InputAction.Back,
          OnCancel
        },
        {
          InputAction.RightAction,
          type =>
          {
            // On non-keyboard devices RightAction is claimed by this set but does nothing.
            if (this.MappingController.CurrentInputDevice != InputDeviceType.Keyboard)
              return;
            OnCancel(type);
          }
        },
        {
          InputAction.Drop,
          _ => {}
        }
      });
      stubMappings = new MappingSet("PlayerBuildingUI_Stub", new Dictionary<InputAction, System.Action<InputKeyActionType>>()
      {
        {
          InputAction.Back,
          _ => {}
        },
        {
          InputAction.RightAction,
          _ => {}
        },
        {
          InputAction.Drop,
          _ => {}
        }
      });
      this.RegisterMapping(buildMappings);
      this.RegisterMapping(cancelMappings);
      this.BuildingStateIsActive = true;
    }

    private void UpdateFakeBuildingPosition()
    {
      // The preview is frozen once the build process has started.
      if (FakeBuilding == null || this.m_PlayerBuildings.IsInBuildingProcess)
        return;
      Vector3 aimPoint = this.Player.Control.AimPoint;
      Vector3 toAim = this.Player.Control.AimPoint - this.Player.transform.position;
      // Reach is three times the area radius, capped at 2.5. For example, radius 0.5 gives 1.5,
      // and radius 1 gives 2.5.
      float maxDistance = Mathf.Min(FakeBuilding.Area.radius * 3f, 2.5f);
      // A far aim, or any gamepad aim, is pulled onto the reach circle along the player-to-aim
      // direction.
      if ((double) toAim.magnitude > (double) maxDistance || this.MappingController.CurrentInputDevice == InputDeviceType.GamePad)
        aimPoint = this.Player.transform.position + toAim.normalized * maxDistance;
      RaycastHit hitInfo;
      // Casts down 20 units from 1.5 above the point against ground layers; with no hit the
      // preview stays where it was.
      if (!Physics.Raycast(new Ray(aimPoint + Vector3.up * 1.5f, Vector3.down), out hitInfo, 20f, (int) this.m_GroundMask))
        return;
      float slopeAngle = Vector3.Angle(hitInfo.normal, Vector3.up);
      // The spot is invalid if the ground is more than 1 unit above or below the player, or
      // steeper than 25 degrees.
      if ((double) Mathf.Abs(hitInfo.point.y - this.Player.transform.position.y) > 1.0 || (double) slopeAngle > 25.0)
      {
        Vector3 flatPoint = aimPoint;
        flatPoint.y = this.Player.transform.position.y;
        aimPoint = flatPoint;
        FakeBuilding.IsCorrect = false;
      }
      else
      {
        LayerMask layerMask = this.m_BuildingOverlapMask;
        // Target and the listed trap IDs leave Underground out of the overlap check, so they can
        // sit where other buildings can't.
        if (this.Player.Buildings.CurrentItemId == "Target" || this.Player.Buildings.CurrentItemId == "SimpleTrap" || (this.Player.Buildings.CurrentItemId == "AdvancedTrap" || this.Player.Buildings.CurrentItemId == "SpikedTrap") || (this.Player.Buildings.CurrentItemId == "SteelTrap" || this.Player.Buildings.CurrentItemId == "RabbitTrap" || (this.Player.Buildings.CurrentItemId == "ElectricTrap" || this.Player.Buildings.CurrentItemId == "IronTrap")) || this.Player.Buildings.CurrentItemId == "HologramTrap")
          layerMask = layerMask & ~LayerMask.GetMask("Underground");
        // The spot is valid only if no collider in the mask overlaps a sphere of the area radius
        // at ground height.
        FakeBuilding.IsCorrect = !Physics.CheckSphere(aimPoint.WithY(hitInfo.point.y), FakeBuilding.Area.radius, (int) layerMask);
      }
      this.FakeBuilding.transform.position = new Vector3(aimPoint.x, hitInfo.point.y, aimPoint.z);
      // -toAim turns the preview toward the player.
      this.RotateFakeBuilding(-toAim);
    }

    private void RotateFakeBuilding(Vector3 direction)
    {
      // Rotation is skipped within 1 unit, where the aim direction is unstable.
      if (FakeBuilding == null || (double) direction.magnitude < 1.0)
        return;
      Quaternion to = Quaternion.LookRotation(direction);
      // Slerps 10 × deltaTime of the way each frame, then keeps only the yaw so the preview stays
      // upright.
      Quaternion smoothed = Quaternion.Slerp(FakeBuilding.transform.rotation, to, 10f * Time.deltaTime);
      this.FakeBuilding.transform.eulerAngles = new Vector3(0.0f, smoothed.eulerAngles.y, 0.0f);
    }

    private FakeBuildable GetFakeBuldingPrefabByID(string buildingID)
    {
      // The first prefab whose name contains the ID is used, so an ID that is part of another
      // prefab's name can match that prefab if it comes first.
      FakeBuildable fakeBuildingPrefab = this.m_FakeBuildablePrefabs.FirstOrDefault<FakeBuildable>(p => p.name.Contains(buildingID));
      if (fakeBuildingPrefab == null)
        Debug.LogError(("Haven't got FakeBuilding for " + buildingID));
      return fakeBuildingPrefab;
    }
  }
}
