/*
 * Drives a scripted, networked tutorial built from a chain of Step objects and a few standalone
 * timed hints. The synced Data holds the started and finished flags and the names of active and
 * completed steps. CreateSteps builds each step with a start action and a completion action. A
 * start action usually requests a highlight through WantsToHighlightElement, or completes the step
 * at once when the game state already satisfies it. SetUpSequence then links every step to one
 * successor. Completion comes from game events subscribed here, from OnUpdate's distance and timer
 * checks, or from TutorialCompleteStepCmd commands routed through CompleteStepCmdHandler;
 * completing an active step starts the next one, and a started step that is already complete
 * passes straight on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetObjects;
using UnityEngine;
using NewNetMsg;

#pragma warning disable 108,114

public class TutorialHintSystem : NetObjects.NetBehaviour<TutorialHintSystemData>
{
    /// <summary>
    /// Radius passed to OpenTilesByRadius around the "Start-2" tile when the tutorial is skipped.
    /// </summary>
    public const int RadiusOpenTiles = 3;
    public const float SatietyOnStartPercent = 85f;

    /// <summary>
    /// Assigned only in OnInit on the authority side and only while still null, so the first
    /// authoritative instance keeps it; HasInstance just tests it for null.
    /// </summary>
    public static TutorialHintSystem Instance { get; private set; }
    public static bool HasInstance => Instance != null;

    /// <summary>
    /// Both events start with an empty delegate so Step can invoke them without a null check. The
    /// float is the step's delay before notify: 3 for LightCampfireStep and PickUpMapStep, 0 for
    /// every other step.
    /// </summary>
    public event Action<Step, float> OnStepStarted = delegate { };
    public event Action<Step> OnStepCompleted = delegate { };

    /// <summary>
    /// Raised with true when a step starts, to ask the UI to highlight an element, and with false
    /// when it completes. The string narrows the element, for example "StoneAxe" for an inventory
    /// slot or a recipe, and is empty when not needed.
    /// </summary>
    public event Action<bool, BrandNewUI.HighlightedElement, string> WantsToHighlightElement = delegate { };
    public event Action ActivateHud = delegate { };
    public Action TutorialSkipped = delegate { };


    private Player m_Player;
    private List<Step> m_MainTutorialSteps;
    private List<StepWithTimer> m_IndependentSteps;

    private MapObject m_MapObject;

    /// <summary>
    /// Caches the Player component on first access; CreateSteps and SkipTutorial fetch it directly
    /// instead.
    /// </summary>
    private Player Player
    {
        get
        {
            if (m_Player == null)
            {
                m_Player = GetComponent<Player>();
            }

            return m_Player;
        }
    }

    public bool IsStarted => Data.TutorialStarted;
    /// <summary>
    /// True between HowToMoveStep's start setting TutorialStarted and OpenMapStep's completion
    /// setting TutorialFinished; both flags are written only with authority.
    /// </summary>
    public bool IsActive => Data.TutorialStarted && !Finished;
    public bool Finished => Data.TutorialFinished;

    public bool IsTutorialSkipped { get; private set; }
    public bool CanUseMap => PickUpMapStep.IsComplete;

    /// <summary>
    /// Becomes true once at least two step names have been recorded as completed in Data.
    /// </summary>
    public bool ShouldTrackQuestes => Data.CompletedSteps.Count >= 2;
    public bool HasActiveIndependedStep => LastActiveStep != null && LastActiveStep.IsIndepended;

    /// <summary>
    /// Looks only at the first name in ActiveSteps, first among the main steps and then among the
    /// independent hints. Returns null when the list is empty or the name matches neither.
    /// </summary>
    public Step LastActiveStep
    {
        get
        {
            Step currentstep = m_MainTutorialSteps.FirstOrDefault(a => a.Name == Data.ActiveSteps.FirstOrDefault());
            if (currentstep == null)
            {
                currentstep = m_IndependentSteps.FirstOrDefault(a => a.Name == Data.ActiveSteps.FirstOrDefault());
            }
            return currentstep;
        }
    }

    /// <summary>
    /// The first independent hint in Active state; OnUpdate ticks only this one each frame.
    /// </summary>
    private StepWithTimer CurrentActiveIndependentStep => m_IndependentSteps.FirstOrDefault(s => s.IsActive);

    /// <summary>
    /// Internal signals raised only by CompleteStepCmdHandler. The steps that wait for a building
    /// confirmation or a pack-up attach one-shot listeners to them in their start actions, and each
    /// listener detaches after its matching id arrives.
    /// </summary>
    private Action<string> BuildingComfirmed = delegate { };
    private Action BuildingsPacked = delegate { };
    private Action<string> BuildingPacked = delegate { };

    /// <summary>
    /// Builds every step in tutorial order, wires the listeners that complete some steps from game
    /// events, and finally links the chain. Called once from OnInit, before any saved progress is
    /// applied.
    /// </summary>
    private void CreateSteps()
    {
        Player player = this.GetComponent<Player>();
        m_MainTutorialSteps = new List<Step>();
        m_IndependentSteps = new List<StepWithTimer>();


        // The lambdas read step properties such as GrabShelterStep that are assigned by these same
        // statements; this works because the lambdas run only after CreateSteps has assigned them.
        // The completion action makes the player think "AfterCrash" unless silent, which is true
        // on a skip or when Start passes an already completed step.
        m_MainTutorialSteps.Add(HowToMoveStep = new Step("HowToMoveStep", "Move", this, () =>
        {
            if (HasAuthority)
            {
                Data.TutorialStarted = true;
                SetDirty("Tutorial was started");
            }
        }, (silent) =>
        {
            if (!silent)
            {
                player.MindSystem.Think("AfterCrash", true);
            }
        }));

        m_MainTutorialSteps.Add(RotateCameraStep = new Step("RotateCameraStep", "RotateCamera", this));

        m_MainTutorialSteps.Add(EnergyBarStep = new Step("EnergyBarStep", "Eat", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.InventorySlot, "EnergyBar");
        }, (_silent) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.InventorySlot, "EnergyBar");
        }));

        // When a shelter already exists, the step completes from inside its own start action while
        // it is still Inactive. DoComplete then reruns the start action, which finds the step
        // complete. Start afterwards takes its already-complete branch, runs the completion action
        // again and moves to the next step.
        m_MainTutorialSteps.Add(GrabShelterStep = new Step("GrabShelterStep", "TakeShelter", this, () =>
        {
            if (player.Buildings.ShelterInfo != null)
            {
                GrabShelterStep.Complete(false);
            }
            else
            {
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ChestWithTents, "");
            }
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ChestWithTents, "");
        }));

        m_MainTutorialSteps.Add(OpenBuildMenuShelterStep = new Step("OpenBuildMenuShelterStep", "SelectBuilding", this, () =>
        {
            // && binds tighter than ||, so the step is passed when a shelter exists and is not
            // packed, or when Sprint is already learned whatever the shelter state. The two
            // following steps use the same test.
            if (player.Buildings.ShelterInfo != null && player.Buildings.ShelterInfo.IsPacked == false || player.Skills.Learned("Sprint"))
            {
                OpenBuildMenuShelterStep.Complete(false);
            }
            else
            {
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ToolBuildings, "");
            }
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ToolBuildings, "");
        }));

        m_MainTutorialSteps.Add(ClickShelterIconStep = new Step("ClickShelterStep", "ClickShelter", this, () =>
        {
            if (player.Buildings.ShelterInfo != null && player.Buildings.ShelterInfo.IsPacked == false || player.Skills.Learned("Sprint"))
            {
                ClickShelterIconStep.Complete(false);
            }
            else
            {
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ToolBuildingsShelter, "");
            }
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ToolBuildingsShelter, "");
        }));

        m_MainTutorialSteps.Add(ClickToBuildShelterStep = new Step("ClickToBuildShelterStep", "ClickToBuild", this, () =>
        {
            if (player.Buildings.ShelterInfo != null && player.Buildings.ShelterInfo.IsPacked == false || player.Skills.Learned("Sprint"))
            {
                ClickToBuildShelterStep.Complete(false);
            }
            else
            {
                // Declared first with an empty delegate so the handler can name its own variable
                // and remove itself. It ignores confirmations for other ids and detaches after the
                // first "Shelter".
                Action<string> onShelterConfirmed = delegate { };

                onShelterConfirmed = delegate (string id)
                {
                    if (id == "Shelter")
                    {
                        ClickToBuildShelterStep.Complete(false);
                        BuildingComfirmed -= onShelterConfirmed;
                    }
                };

                BuildingComfirmed += onShelterConfirmed;
            }
        }));

        // Attached at creation, unlike the workshop handler, so entering any building whose
        // lowercased id contains "shelter" completes OpenShelterUIStep even before that step is
        // active. A call for another player's UID or with a null building only logs an error and
        // stays subscribed.
        Action<IBuilding, KeyValueStorage.UID> onShelterEnter = delegate { };

        onShelterEnter = delegate (IBuilding building, KeyValueStorage.UID playerUID)
        {
            if (playerUID != player.UID)
            {
                Debug.LogError("Event was executed on wrong player! Mb somewhere lost unsubscribe on this event!");
            }
            else if (building == null)
            {
                Debug.LogError("Building was NULL or lost unsubscribtion on event");
            }
            else
            {
                string buildingName = building.id.ToLower();
                if (buildingName.Contains("shelter"))
                {
                    OpenShelterUIStep.Complete(false);
                    player.Buildings.OnBuildingEnter -= onShelterEnter;
                }
            }
        };

        player.Buildings.OnBuildingEnter += onShelterEnter;

        m_MainTutorialSteps.Add(OpenShelterUIStep = new Step("OpenShelterUIStep", "EnterShelter", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ShelterBuilding, "");
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ShelterBuilding, "");
        }));

        m_MainTutorialSteps.Add(ClickOnSprintStep = new Step("ClickOnSprintStep", "ChooseSprint", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ShelterSkill, "Sprint");
        }, (_) =>
        {

        }));

        // Attached at creation, so learning any skill whose id contains "Sprint" completes
        // LearnSprintStep whatever step is current, then detaches.
        Action<Skill> onSkillLearned = delegate { };

        onSkillLearned = delegate (Skill s)
        {
            if (s.id.Contains("Sprint"))
            {
                LearnSprintStep.Complete(false);
                player.Skills.SkillLearned -= onSkillLearned;
            }
        };

        player.Skills.SkillLearned += onSkillLearned;

        // Its completion removes the ShelterSkill highlight that ClickOnSprintStep turned on,
        // since ClickOnSprintStep's own completion action is empty.
        m_MainTutorialSteps.Add(LearnSprintStep = new Step("LearnSprintStep", "LearnSprint", this, () =>
        {

        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ShelterSkill, "Sprint");
        }));

        // Completes at once when the shelter is already packed. Otherwise it highlights the
        // pack-up control and waits for a BuildingPacked("Shelter") signal.
        m_MainTutorialSteps.Add(ShelterPackupStep = new Step("ShelterPackupStep", "ShelterPackup", this, () =>
        {
            if (player.Buildings.ShelterInfo != null && player.Buildings.ShelterInfo.IsPacked == true)
            {
                ShelterPackupStep.Complete(false);
            }
            else
            {
                Action<string> onShelterPackup = delegate { };

                onShelterPackup = delegate (string id)
                {
                    if (id == "Shelter")
                    {
                        ShelterPackupStep.Complete(false);
                        BuildingPacked -= onShelterPackup;
                    }
                };

                BuildingPacked += onShelterPackup;

                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ShelterPackup, "");
            }
        }, (s) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ShelterPackup, "");
        }));

        // Has no start action; its completion action looks for a StoneAxe in the inventory or in
        // either weapon slot. DoComplete runs this before StartNext, so the workshop steps it
        // completes are already done when the chain reaches them, and Start passes through them to
        // the next incomplete step.
        m_MainTutorialSteps.Add(UseSprintStep = new Step("UseSprintStep", "TrySprint", this, null, (_) =>
        {
            bool hasStoneAxe1 = false;
            bool hasStoneAxe2 = false;

            foreach (Item item in Player.Inventory)
            {
                if (item != null && item.id == "StoneAxe")
                {
                    hasStoneAxe1 = true;
                    break;
                }
            }

            hasStoneAxe2 = (Player.equipment.FirstWeapon != null && Player.equipment.FirstWeapon.id == "StoneAxe") || (Player.equipment.SecondWeapon != null && Player.equipment.SecondWeapon.id == "StoneAxe");

            // An axe anywhere skips the gather, build, craft and pack-up steps. EquipStoneExeStep
            // is skipped only when the axe is already in a weapon slot, so an axe left in the
            // inventory still stops at the equip hint.
            if (hasStoneAxe1 || hasStoneAxe2)
            {
                GartherResourcesStep.Complete(false);
                OpenBuildMenuWorkshopStep.Complete(false);
                ClickWorkshopIconStep.Complete(false);
                ClickToBuildWorkshopStep.Complete(false);
                OpenWorkshopUIStep.Complete(false);
                ChooseStoneAxeStep.Complete(false);
                ClickCraftAxeStep.Complete(false);
                WorkshopPackupStep.Complete(false);
                if (hasStoneAxe2)
                {
                    EquipStoneExeStep.Complete(false);
                }
            }
        }));

        // Attached only when OpenWorkshopUIStep's start action runs, so entering a workshop before
        // then does not count. It matches ids containing "workshop" after lowercasing and detaches
        // after the first match.
        Action<IBuilding, KeyValueStorage.UID> onWorkshopEnter = (b, c) => { };

        onWorkshopEnter = delegate (IBuilding building, KeyValueStorage.UID playerUID)
        {
            if (playerUID != player.UID)
            {
                Debug.LogError("Event was executed on wrong player! Mb somewhere lost unsubscribe on this event!");
            }
            else if (building == null)
            {
                Debug.LogError("Building was NULL or lost unsubscribtion on event");
            }
            else
            {
                string buildingName = building.id.ToLower();
                if (buildingName.Contains("workshop"))
                {
                    OpenWorkshopUIStep.Complete(false);
                    player.Buildings.OnBuildingEnter -= onWorkshopEnter;
                }
            }
        };


        // Completes by itself when the player holds at least 20 Wood and 10 Stone (see
        // StepBuildWorkshop), or at start when a workshop already exists. Unlike the shelter
        // steps, the later workshop steps test only that the workshop exists and is not packed.
        m_MainTutorialSteps.Add(GartherResourcesStep = new StepBuildWorkshop(player, 20, 10, "GartherResourcesStep", "GatherResources", this, () =>
        {

            if (player.Buildings.WorkshopInfo != null)
            {
                GartherResourcesStep.Complete(false);
            }
        }, null));

        m_MainTutorialSteps.Add(OpenBuildMenuWorkshopStep = new Step("OpenBuildMenuWorkshopStep", "SelectBuilding", this, () =>
        {
            if (player.Buildings.WorkshopInfo != null && player.Buildings.WorkshopInfo.IsPacked == false)
            {
                OpenBuildMenuWorkshopStep.Complete(false);
            }
            else
            {
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ToolBuildings, "");
            }
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ToolBuildings, "");
        }));

        m_MainTutorialSteps.Add(ClickWorkshopIconStep = new Step("ClickWorkshopIconStep", "ClickWorkshop", this, () =>
        {
            if (player.Buildings.WorkshopInfo != null && player.Buildings.WorkshopInfo.IsPacked == false)
            {
                ClickWorkshopIconStep.Complete(false);
            }
            else
            {
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ToolBuildingsWorkshop, "");
            }
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ToolBuildingsWorkshop, "");
        }));

        m_MainTutorialSteps.Add(ClickToBuildWorkshopStep = new Step("ClickToBuildWorkshopStep", "ClickToBuild", this, () =>
        {
            if (player.Buildings.WorkshopInfo != null && player.Buildings.WorkshopInfo.IsPacked == false)
            {
                ClickToBuildWorkshopStep.Complete(false);
            }
            else
            {
                Action<string> onWorkshopConfirmed = delegate { };

                onWorkshopConfirmed = delegate (string id)
                {
                    if (id == "Workshop")
                    {
                        ClickToBuildWorkshopStep.Complete(false);
                        BuildingComfirmed -= onWorkshopConfirmed;
                    }
                };

                BuildingComfirmed += onWorkshopConfirmed;
            }
        }));

        m_MainTutorialSteps.Add(OpenWorkshopUIStep = new Step("OpenWorkshopUIStep", "EnterWorkshop", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.WorkshopBuilding, "");
            player.Buildings.OnBuildingEnter += onWorkshopEnter;
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.WorkshopBuilding, "");
        }));

        m_MainTutorialSteps.Add(ChooseStoneAxeStep = new Step("ChooseStoneAxeStep", "ChooseStoneAxe", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.WorkshopReciept, "StoneAxe");
        }, (_) =>
        {

        }));

        // Has an empty start action. Its completion clears the recipe highlight that
        // ChooseStoneAxeStep raised, so the StoneAxe recipe stays highlighted across both steps.
        m_MainTutorialSteps.Add(ClickCraftAxeStep = new Step("ClickCraftAxeStep", "ClickCraft", this, () =>
        {

        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.WorkshopReciept, "StoneAxe");
        }));

        m_MainTutorialSteps.Add(WorkshopPackupStep = new Step("WorkshopPackupStep", "WorkshopPackup", this, () =>
        {
            if (player.Buildings.WorkshopInfo != null && player.Buildings.WorkshopInfo.IsPacked == true)
            {
                WorkshopPackupStep.Complete(false);
            }
            else
            {
                Action<string> onWorkshopPackup = delegate { };

                onWorkshopPackup = delegate (string id)
                {
                    if (id == "Workshop")
                    {
                        WorkshopPackupStep.Complete(false);
                        BuildingPacked -= onWorkshopPackup;
                    }
                };

                BuildingPacked += onWorkshopPackup;

                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.WorkshopPackup, "");
            }
        }, (s) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.WorkshopPackup, "");
        }));

        // The highlight request after the check runs even when the step has just completed,
        // because there is no else branch. The completion action that Start runs afterwards clears
        // it.
        m_MainTutorialSteps.Add(EquipStoneExeStep = new Step("EquipStoneExeStep", "TakeStoneAxe", this, () =>
        {
            if ((Player.equipment.FirstWeapon != null && Player.equipment.FirstWeapon.id == "StoneAxe") || (Player.equipment.SecondWeapon != null && Player.equipment.SecondWeapon.id == "StoneAxe"))
            {
                EquipStoneExeStep.Complete(false);
            }

            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.InventorySlot, "StoneAxe");
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.InventorySlot, "StoneAxe");
        }));

        // Completes at once only when both buildings exist and are packed. Otherwise it highlights
        // both buildings and both pack-up controls and waits for the BuildingsPacked signal, which
        // carries no building id.
        m_MainTutorialSteps.Add(PackupBuildingsStep = new Step("PackupBuildingsStep", "PackUp", this, () =>
        {
            if (player.Buildings.ShelterInfo != null && player.Buildings.ShelterInfo.IsPacked == true && player.Buildings.WorkshopInfo != null && player.Buildings.WorkshopInfo.IsPacked == true)
            {
                PackupBuildingsStep.Complete(false);
            }
            else
            {
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.WorkshopPackup, "");
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ShelterPackup, "");
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.WorkshopBuilding, "");
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ShelterBuilding, "");

                Action onBuildingsPacked = delegate { };

                onBuildingsPacked = delegate
                {
                    PackupBuildingsStep.Complete(false);
                    BuildingsPacked -= onBuildingsPacked;
                };

                BuildingsPacked += onBuildingsPacked;
            }
        }, (silent) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ShelterBuilding, "");
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.WorkshopBuilding, "");
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.WorkshopPackup, "");
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ShelterPackup, "");
            if (!silent)
            {
                player.MindSystem.Think("HomeTutorial", true);
            }
        }));

        // Opens the "HomeTutorial" map tile for this object's UID and looks for a spawned map
        // object whose name contains "TFindHome". If none exists yet, OnObjectInitialized picks it
        // up when it is spawned. OnUpdate completes the step once the player is near it.
        m_MainTutorialSteps.Add(FindHomeStep = new Step("FindHomeStep", "FollowMarker", this, () =>
        {
            Locator.ObjectCreator.MapController.OpenTile(UID, new Index[] { Locator.World.GetIndexByTileId("HomeTutorial") });

            NetIdentity obj = Locator.ObjectCreator.FirstOrDefault(a =>
            {
                var map = a.GetComponent<MapObject>();
                return map != null ? map.name.Contains("TFindHome") : false;
            });

            if (obj == null)
            {
                Locator.ObjectCreator.ObjectInitialized += OnObjectInitialized;
                return;
            }

            m_MapObject = obj.GetComponent<MapObject>();
        }));

        m_MainTutorialSteps.Add(FirstEnterCellarStep = new Step("FirstEnterCellarStep", "EnterCellar", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.Hatch, "");
        }, (silent) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.Hatch, "");
            // If the equipped weapon has one of the four listed ids, this completes the campfire,
            // stick, torch and second cellar steps and returns before the "TorchTutorial" thought.
            // Those steps are complete before StartNext runs, so the chain goes straight to
            // PickUpMapStep.
            if (Player.equipment.EquippedWeapon != null)
            {
                if (Player.equipment.EquippedWeapon.id == "Torch" || Player.equipment.EquippedWeapon.id == "Torch2" || Player.equipment.EquippedWeapon.id == "CaveDiamond" || Player.equipment.EquippedWeapon.id == "FlashlightOn")
                {
                    LightCampfireStep.Complete(false);
                    CraftStickStep.Complete(false);
                    CraftTorchStep.Complete(false);
                    SecondEnterCellarStep.Complete(false);
                    return;
                }
            }
            if (!silent)
            {
                player.MindSystem.Think("TorchTutorial", true);
            }
        }));

        // Set to null first so the lambda can refer to itself. It completes LightCampfireStep when
        // Wood is roasted and then detaches; other roasted items leave it attached.
        Action<Item> onRoastItem = null;

        onRoastItem = delegate (Item item)
        {
            if (item.id == "Wood")
            {
                LightCampfireStep.Complete(false);
                player.ItemRoasted -= onRoastItem;
            }
        };

        // Completes when any created Burner is a campfire that is burning. Otherwise it highlights
        // the campfire and waits for roasted Wood. The true and 3f arguments keep the step in the
        // main chain and send a delay of 3 with its start notification.
        m_MainTutorialSteps.Add(LightCampfireStep = new Step("LightCampfireStep", "LightCampfire", this, () =>
        {
            var campfire = Locator.ObjectCreator.GetObjectsOfType<Burner>().Where(b => b.IsCampfire && b.IsBurning).FirstOrDefault();

            if (campfire != null)
            {
                LightCampfireStep.Complete(false);
            }
            else
            {
                WantsToHighlightElement(true, BrandNewUI.HighlightedElement.CampfireBuilding, "");
                player.ItemRoasted += onRoastItem;
            }
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.CampfireBuilding, "");
        }, true, 3f));

        m_MainTutorialSteps.Add(CraftStickStep = new Step("CraftStickStep", "CraftStick", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.WorkshopReciept, "Stick");
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.WorkshopReciept, "Stick");
        }));

        m_MainTutorialSteps.Add(CraftTorchStep = new Step("CraftTorchStep", "CraftTorch", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.CampfireBuilding, "");
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.CampfireBuilding, "");
        }));

        m_MainTutorialSteps.Add(SecondEnterCellarStep = new Step("SecondEnterCellarStep", "EnterCellar", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.Hatch, "");
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.Hatch, "");
        }));

        m_MainTutorialSteps.Add(PickUpMapStep = new Step("PickUpMapStep", "TakeMap", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.Alaskamap, "");
        }, (_) =>
        {
            // Opens four map tiles in a row, x from 14 to 17 at y 10, for this object's UID. This
            // runs on every run of the completion action, silent ones included.
            Locator.ObjectCreator.MapController.OpenTile(UID, new Index[] { new Index(14, 10), new Index(15, 10), new Index(16, 10), new Index(17, 10) });

            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.Alaskamap, "");
        }, delay: 3f));

        m_MainTutorialSteps.Add(OpenMapStep = new Step("OpenMapStep", "OpenMap", this, () =>
        {
            WantsToHighlightElement(true, BrandNewUI.HighlightedElement.ToolMap, "");
        }, (_) =>
        {
            WantsToHighlightElement(false, BrandNewUI.HighlightedElement.ToolMap, "");


            // This completion ends the tutorial. With authority it sets TutorialFinished, after
            // which Start refuses main steps, while independent hints may start and complete.
            if (HasAuthority)
            {
                Data.TutorialFinished = true;
                SetDirty("Tutorial finised");
            }
        }));

        // -------------------  Independent steps ---------------------

        m_IndependentSteps.Add(DomesticateHint = new StepWithTimer("DomesticateHint", "TameAnimal", this, 10f, null, null, false));
        // Independent hints pass false for isNotIndepended, so IsIndepended is true. They have no
        // actions and Start refuses them while the tutorial is active. They complete only after
        // the tutorial is started and finished, when their ten-second timer runs out in OnUpdate
        // or when a command arrives.
        m_IndependentSteps.Add(ThrowWeaponHint = new StepWithTimer("ThrowWeaponHint", "ThrowWeapon", this, 10f, null, null, false));
        m_IndependentSteps.Add(StrongAttackHint = new StepWithTimer("StrongAttackHint", "StrongAttack", this, 10f, null, null, false));
        m_IndependentSteps.Add(ThrowHandStone = new StepWithTimer("ThrowHandStone", "ThrowStone", this, 10f, null, null, false));

       
        // Linking comes last because AddCallback needs every step object to exist.
        SetUpSequence();
    }

    /// <summary>
    /// Stores only the first initialized object whose MapObject name contains "TFindHome"; later
    /// matches are ignored while one is held.
    /// </summary>
    private void OnObjectInitialized(NetIdentity identity)
    {
        MapObject mapObject = identity.GetComponent<MapObject>();

        if (m_MapObject == null && mapObject != null && mapObject.name.Contains("TFindHome"))
        {
            m_MapObject = identity.GetComponent<MapObject>();
        }
    }

    public override void OnUpdate()
    {
        // Compares positions on the ground plane using only x and z, so height is ignored. At a
        // distance of 12 or less the target is dropped, FindHomeStep completes and the spawn
        // listener detaches. Example: a map object at (0, 5, 0) and a player at (9, 0, 8) are
        // about 12.04 apart, so nothing happens yet.
        if (m_MapObject != null && Vector2.Distance(new Vector2(m_MapObject.transform.position.x, m_MapObject.transform.position.z), new Vector2(Player.transform.position.x, Player.transform.position.z)) <= 12)
        {
            m_MapObject = null;
            FindHomeStep.Complete(false);

            Locator.ObjectCreator.ObjectInitialized -= OnObjectInitialized;
        }

        // UpdateStep returns early when the hint is not Active or its timer is spent, so ticking a
        // finished hint does nothing.
        if (CurrentActiveIndependentStep != null)
        {
            CurrentActiveIndependentStep.UpdateStep();
        }
    }

    /// <summary>
    /// Order matters here. Steps must exist before saved data is applied, and the persistence
    /// handlers are attached before ContinueTutorial so that restarted steps are recorded.
    /// Non-authoritative copies only build the steps and register the command handler.
    /// </summary>
    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);

        Identity.RegisterCommandHandler<TutorialCompleteStepCmd>(CompleteStepCmdHandler);
        CreateSteps();
        if (hasAuthority)
        {
            // Adds a step name to ActiveSteps only once and marks Data dirty so the change syncs;
            // the delay argument is not used here.
            OnStepStarted += (step, _delay) =>
            {
                if (!Data.ActiveSteps.Contains(step.Name))
                {
                    Data.ActiveSteps.Add(step.Name);
                    SetDirty("Step activated");
                }
            };

            // Moves the name from ActiveSteps to CompletedSteps. For a step completed while
            // inactive, the Remove finds nothing.
            OnStepCompleted += (step) =>
            {
                Data.CompletedSteps.Add(step.Name);
                Data.ActiveSteps.Remove(step.Name);
                SetDirty("Step completed");
            };
            // Marks saved steps complete without running their actions, so the chain later skips
            // them through Start's already-complete branch.
            LoadTutorialData();

            // An independent hint saved as active also triggers a resume, even after the tutorial
            // has finished.
            if (IsActive || Data.ActiveSteps.Any())
            {
                ContinueTutorial();
            }
            else
            {
                TryStartTutorial();
            }

            if (Instance == null)
            {
                Instance = this;
            }
        }
    }

    private void TryStartTutorial()
    {
    }

    /// <summary>
    /// Each id is searched among the main steps first, then among the independent hints. Names not
    /// found are logged and skipped, so a renamed step loses its saved completion.
    /// </summary>
    private void LoadTutorialData()
    {
        for (int i = 0; i < Data.CompletedSteps.Count; i++)
        {
            string id = Data.CompletedSteps[i];

            Step step = m_MainTutorialSteps.FirstOrDefault(x => x.Name == id);
            if (step != null)
            {
                step.Deserialize(true);
            }
            else
            {
                StepWithTimer stepWithTimer = m_IndependentSteps.FirstOrDefault(x => x.Name == id);
                if (stepWithTimer != null)
                {
                    stepWithTimer.Deserialize(true);
                }
                else
                {
                    Debug.LogErrorFormat("Unknown tutorial step ID '{0}'", id);
                }
            }
        }
    }

    /// <summary>
    /// Restarting reruns each step's start action, which restores the highlights and event
    /// listeners that are not saved. A step whose start action completes it at once advances the
    /// chain as in a live run.
    /// </summary>
    private void ContinueTutorial()
    {
        for (int i = 0; i < Data.ActiveSteps.Count; i++)
        {
            string id = Data.ActiveSteps[i];

            Step step = m_MainTutorialSteps.Find(a => a.Name == id);
            if (step != null)
            {
                step.Start();
            }
            else
            {
                StepWithTimer stepWithTimer = m_IndependentSteps.FirstOrDefault(a => a.Name == id);
                if (stepWithTimer != null)
                {
                    stepWithTimer.Start();
                }
            }
        }
    }

    /// <summary>
    /// Raises ActivateHud and starts HowToMoveStep, whose start action marks the tutorial started
    /// when this object has authority.
    /// </summary>
    public void StartTutorial()
    {
        ActivateHud();
        FirstStep.Start();
    }

    /// <summary>
    /// Completes every main step as skipped, so completion actions receive true, suppress their
    /// thoughts and send no analytics. It then grants the Map, Build and Sprint skills when
    /// missing.
    /// </summary>
    public void SkipTutorial(bool shouldOpentiles = true)
    {

        IsTutorialSkipped = true;

        Player player = GetComponent<Player>();

        // Callers can turn tile opening off; when on, tiles within RadiusOpenTiles of the tile
        // named "Start-2" are opened.
        if (shouldOpentiles)
        {
            Index start1 = Locator.World.GetIndexByTileId("Start-2");

            Locator.ObjectCreator.MapController.OpenTilesByRadius(UID, start1, RadiusOpenTiles);
        }

        player.satiety.value = player.satietyMax.value;

        // OpenMapStep goes first so that, with authority, TutorialFinished is already set while
        // the other steps complete; StartNext from the active step then hits Start's finished
        // check and starts nothing. A step that was not active still runs its start action before
        // its completion action, so it may briefly raise a highlight that its completion clears.
        LastStep.Complete(true);

        for (int i = 0; i < m_MainTutorialSteps.Count; i++)
        {
            m_MainTutorialSteps[i].Complete(true);
        }

        // Every main step is complete by now. When TutorialFinished has been set this call returns
        // at Start's first check; otherwise it walks the whole chain through the already-complete
        // branch, with silent completions.
        FirstStep.Start();

        if (!player.Skills.Learned("Map"))
        {
            player.Skills.AuthAddSkill("Map");
        }

        if (!player.Skills.Learned("Build"))
        {
            player.Skills.AuthAddSkill("Build");
        }

        if (!player.Skills.Learned("Sprint"))
        {
            player.Skills.AuthAddSkill("Sprint");
        }
        // Closes the quest for this player's UID and raises the "AfterCrash" thought directly,
        // since the silent HowToMoveStep completion suppressed it.
        player.QuestSystem.ForceCompleteQuest("Tutorial", player.UID);

        player.MindSystem.Think("AfterCrash", true);

        TutorialSkipped();
    }

    /// <summary>
    /// Sends the step name as a command; CompleteStepCmdHandler does the completion on the
    /// receiving side.
    /// </summary>
    public void CmdCompleteStep(string id)
    {
        SendCommand(new TutorialCompleteStepCmd { StepName = id });
    }

    /// <summary>
    /// Resolves the name among the main steps, then among the independent hints, and ignores
    /// unknown names. Five building steps are not completed here: their names raise the matching
    /// internal signal, and the listener attached in that step's start action completes it. A
    /// command that arrives before that start action has run therefore has no effect.
    /// </summary>
    private void CompleteStepCmdHandler(TutorialCompleteStepCmd cmd)
    {
        TutorialHintSystem.Step getStepByName = this.m_MainTutorialSteps.FirstOrDefault((TutorialHintSystem.Step x) => x.Name == cmd.StepName);

        if (getStepByName == null)
        {
            getStepByName = this.m_IndependentSteps.FirstOrDefault((TutorialHintSystem.StepWithTimer x) => x.Name == cmd.StepName);

            if (getStepByName == null)
            {
                return;
            }
        }
        string name = getStepByName.Name;

        switch (name)
        {
            case "ClickToBuildWorkshopStep":
                this.BuildingComfirmed("Workshop");
                return;

            case "ClickToBuildShelterStep":
                this.BuildingComfirmed("Shelter");
                return;

            case "PackupBuildingsStep":
                this.BuildingsPacked();
                return;

            case "ShelterPackupStep":
                this.BuildingPacked("Shelter");
                return;

            case "WorkshopPackupStep":
                this.BuildingPacked("Workshop");
                return;
        }

        // Every other step, independent hints included, completes directly; independent ones still
        // need the tutorial to be both started and finished.
        getStepByName.Complete(false);
    }

    /// <summary>
    /// Fixed ends of the chain, used by StartTutorial and SkipTutorial.
    /// </summary>
    public Step FirstStep => HowToMoveStep;

    public Step LastStep => OpenMapStep;

    // FIRST CHAPTER
    public Step HowToMoveStep { get; private set; }
    public Step RotateCameraStep { get; private set; }
    public Step EnergyBarStep { get; private set; }
    public Step GrabShelterStep { get; private set; }
    public Step OpenBuildMenuShelterStep { get; private set; }
    public Step ClickShelterIconStep { get; private set; }
    public Step ClickToBuildShelterStep { get; private set; }
    public Step OpenShelterUIStep { get; private set; }
    public Step ClickOnSprintStep { get; private set; }
    public Step LearnSprintStep { get; private set; }
    public Step ShelterPackupStep { get; private set; }

    public Step UseSprintStep { get; private set; }

    public StepBuildWorkshop GartherResourcesStep { get; private set; }
    public Step OpenBuildMenuWorkshopStep { get; private set; }
    public Step ClickWorkshopIconStep { get; private set; }
    public Step ClickToBuildWorkshopStep { get; private set; }
    public Step OpenWorkshopUIStep { get; private set; }
    public Step ChooseStoneAxeStep { get; private set; }
    public Step ClickCraftAxeStep { get; private set; }
    public Step WorkshopPackupStep { get; private set; }
    public Step EquipStoneExeStep { get; private set; }
    public Step PackupBuildingsStep { get; private set; }
    public Step FindHomeStep { get; private set; }

    public Step FirstEnterCellarStep { get; private set; }
    public Step LightCampfireStep { get; private set; }
    public Step CraftStickStep { get; private set; }
    public Step EnterWorkshopStickStep { get; private set; }
    public Step ClickCraftStickStep { get; private set; }
    public Step CraftTorchStep { get; private set; }
    public Step SecondEnterCellarStep { get; private set; }

    public Step PickUpMapStep { get; private set; }

    public Step OpenMapStep { get; private set; }

    // INDEPENDENTLY STEPS

    public StepWithTimer DomesticateHint { get; private set; }
    public StepWithTimer ThrowWeaponHint { get; private set; }
    public StepWithTimer StrongAttackHint { get; private set; }
    public StepWithTimer ThrowHandStone { get; private set; }

    public StepWithTimer PlayerRiseHint { get; private set; }

    /// <summary>
    /// AddCallback replaces the successor, so each step has at most one next step, and linking the
    /// same step twice keeps only the last link. OpenMapStep gets no successor, which ends the
    /// chain.
    /// </summary>
    private void SetUpSequence()
    {
        HowToMoveStep.AddCallback(RotateCameraStep);
        RotateCameraStep.AddCallback(EnergyBarStep);
        EnergyBarStep.AddCallback(GrabShelterStep);
        GrabShelterStep.AddCallback(OpenBuildMenuShelterStep);
        OpenBuildMenuShelterStep.AddCallback(ClickShelterIconStep);
        ClickShelterIconStep.AddCallback(ClickToBuildShelterStep);
        ClickToBuildShelterStep.AddCallback(OpenShelterUIStep);
        OpenShelterUIStep.AddCallback(ClickOnSprintStep);
        ClickOnSprintStep.AddCallback(LearnSprintStep);
        LearnSprintStep.AddCallback(ShelterPackupStep);
        ShelterPackupStep.AddCallback(UseSprintStep);
        UseSprintStep.AddCallback(GartherResourcesStep);        
        GartherResourcesStep.AddCallback(OpenBuildMenuWorkshopStep);
        OpenBuildMenuWorkshopStep.AddCallback(ClickWorkshopIconStep);
        ClickWorkshopIconStep.AddCallback(ClickToBuildWorkshopStep);
        ClickToBuildWorkshopStep.AddCallback(OpenWorkshopUIStep);
        OpenWorkshopUIStep.AddCallback(ChooseStoneAxeStep);
        ChooseStoneAxeStep.AddCallback(ClickCraftAxeStep);
        ClickCraftAxeStep.AddCallback(WorkshopPackupStep);
        WorkshopPackupStep.AddCallback(EquipStoneExeStep);
        EquipStoneExeStep.AddCallback(PackupBuildingsStep);
        PackupBuildingsStep.AddCallback(FindHomeStep);



        FindHomeStep.AddCallback(FirstEnterCellarStep);
        FirstEnterCellarStep.AddCallback(LightCampfireStep);
        LightCampfireStep.AddCallback(CraftStickStep);
        CraftStickStep.AddCallback(CraftTorchStep);
        CraftTorchStep.AddCallback(SecondEnterCellarStep);
        SecondEnterCellarStep.AddCallback(PickUpMapStep);
        PickUpMapStep.AddCallback(OpenMapStep);
    }

    private interface IComplete
    {
        void Complete(bool skipped = false);
    }

    /// <summary>
    /// One tutorial step as a state machine that goes from Inactive to Active to Complete, with its
    /// start and completion actions and a link to the next step's Start. The state is held only in
    /// memory; persistence goes through the owner's OnStepStarted and OnStepCompleted events.
    /// </summary>
    public class Step : IComplete
    {
        private enum State
        {
            Inactive,
            Active,
            Complete,
        }
        /// <summary>
        /// Defaults to an empty delegate so the last step can call it; AddCallback overwrites it.
        /// </summary>
        Action StartNext = delegate { };

        private State m_State = State.Inactive;
        private readonly string m_Name;
        private readonly string m_LocalizationKey;
        private readonly TutorialHintSystem m_HintSystem;
        private readonly Action m_DoStart;
        private readonly Action<bool> m_DoComplete;
        private readonly bool m_IsIndepended;

        private readonly float m_DelayBeforeNotify;

        public bool IsComplete => m_State == State.Complete;

        public string Name => m_Name;
        public string Key => m_LocalizationKey;

        public bool IsIndepended => m_IsIndepended;
        public bool IsActive => m_State == State.Active;

        /// <summary>
        /// isNotIndepended defaults to true, so a step belongs to the main chain unless false is
        /// passed. delay is only forwarded with OnStepStarted.
        /// </summary>
        public Step(string name, string localizationKey, TutorialHintSystem tutorial, Action doStart = null, Action<bool> doComplete = null, bool isNotIndepended = true, float delay = 0)
        {
            m_Name = name;
            // "Tip_" is prefixed to the key, so "Move" becomes "Tip_Move"; analytics report this
            // prefixed key.
            m_LocalizationKey = "Tip_" + localizationKey;
            m_HintSystem = tutorial;
            m_DoStart = doStart;
            m_DoComplete = doComplete;
            m_IsIndepended = !isNotIndepended;
            m_DelayBeforeNotify = delay;
        }

        /// <summary>
        /// Only true changes anything; passing false never resets a completed step.
        /// </summary>
        public void Deserialize(bool complete)
        {
            if (complete)
            {
                m_State = State.Complete;
            }
        }

        public void AddCallback(Step step)
        {
            StartNext = new Action(step.Start);
        }

        /// <summary>
        /// Main steps are refused once the tutorial is finished, and independent hints while it is
        /// active. The start action runs before the state check, so it can complete the step
        /// itself. A complete step then runs its completion action silently and hands over to the
        /// next step, which is how saved or skipped steps are passed through.
        /// </summary>
        public void Start()
        {
            if (m_HintSystem.Finished && IsIndepended == false)
            {
                return;
            }
            if (m_HintSystem.IsActive && IsIndepended)
            {
                return;
            }

            if (m_DoStart != null)
            {
                m_DoStart();
            }

            // Only an incomplete step becomes Active and is announced. Restarting an Active step
            // announces it again, and the authority handler ignores the duplicate name.
            if (!IsComplete)
            {
                m_State = State.Active;
                m_HintSystem.OnStepStarted(this, m_DelayBeforeNotify);
            }
            else
            {
                if (m_DoComplete != null)
                {
                    m_DoComplete(true);
                }
                StartNext();
            }
        }

        /// <summary>
        /// Completion is one-way and takes effect once. Independent hints return unless the
        /// tutorial is both started and finished. The active flag is read before the state changes:
        /// an inactive step runs its start action first so its side effects happen, and only a step
        /// that was active moves the chain on.
        /// </summary>
        protected virtual void DoComplete(bool skipped)
        {
            if (IsIndepended)
            {
                if (!(m_HintSystem.IsStarted && m_HintSystem.Finished))
                {
                    return;
                }
            }

            if (!IsComplete)
            {
                bool isActive = m_State == State.Active;
                m_State = State.Complete;

                // Example: OpenShelterUIStep, completed by entering the shelter early, raises its
                // highlight here and its completion action clears it in the next call, but
                // ClickOnSprintStep is not started.
                if (!isActive && m_DoStart != null)
                {
                    m_DoStart();
                }

                if (m_DoComplete != null)
                {
                    m_DoComplete(skipped);
                }

                m_HintSystem.OnStepCompleted(this);

                // The completion action has already run at this point, so any steps it completed
                // are passed through when the next step starts.
                if (isActive)
                {
                    StartNext();
                }

                // Skipped completions send no analytics; the last argument reports whether the
                // step was active when it completed.
                if (!skipped)
                {
                    MainAnalytic.TutorialStepComplete(m_HintSystem.Player, Key, isActive);
                }
            }
        }

        public void Complete(bool skipped = false)
        {
            DoComplete(skipped);
        }

        /// <summary>
        /// Checks only local state, so a step already complete here sends no command; the receiver
        /// does the completion.
        /// </summary>
        public void CmdComplete()
        {
            if (!IsComplete)
            {
                m_HintSystem.CmdCompleteStep(m_Name);
            }
        }
    }

    /// <summary>
    /// A main step that also completes when the inventory holds the required totals of Wood and
    /// Stone, checked on every inventory slot change.
    /// </summary>
    public class StepBuildWorkshop : Step
    {
        readonly Player Player;

        readonly int WoodCount;
        readonly int StoneCount;

        /// <summary>
        /// skippable is passed as isNotIndepended, so the default true keeps this step in the main
        /// chain.
        /// </summary>
        public StepBuildWorkshop(Player player, int needWodd, int needStone, string name, string key, TutorialHintSystem tutorial, Action doStart = null, Action<bool> doComplete = null, bool skippable = true)
            : base(name, key, tutorial, doStart, doComplete, skippable)
        {
            Player = player;
            WoodCount = needWodd;
            StoneCount = needStone;

            // Subscribes at construction, so gathering counts even before the step starts.
            // Reaching the totals while the step is inactive completes it without advancing the
            // chain.
            Player.Inventory.SlotChanged += OnInventoryChanged;
        }

        /// <summary>
        /// Both thresholds are inclusive. Example with GartherResourcesStep's 20 and 10: 25 Wood
        /// and 9 Stone returns, while 20 Wood and 10 Stone completes.
        /// </summary>
        private void OnInventoryChanged(int slot)
        {
            var inventory = Player.Inventory;

            if (inventory.CountTotal("Wood") < WoodCount || inventory.CountTotal("Stone") < StoneCount)
                return;

            Complete();
        }

        /// <summary>
        /// Detaches the inventory listener whenever completion is attempted, including when the
        /// step was already complete.
        /// </summary>
        protected override void DoComplete(bool skipped)
        {
            base.DoComplete(skipped);

            Player.Inventory.SlotChanged -= OnInventoryChanged;
        }
    }

    /// <summary>
    /// An independent hint that completes itself after a countdown, in seconds of frame time, that
    /// runs only while the hint is Active.
    /// </summary>
    public class StepWithTimer : Step
    {
        private float m_Timer;

        public StepWithTimer(string name, string localizationKey, TutorialHintSystem tutorial, float timer, Action doStart = null, Action<bool> doComplete = null, bool isNotIndepended = true)
            : base(name, localizationKey, tutorial, doStart, doComplete, isNotIndepended)
        {
            m_Timer = timer;
        }

        /// <summary>
        /// Called each frame from OnUpdate. The timer is never reset, so once spent the hint cannot
        /// complete by time again. Example: 10 seconds at a steady 0.02 per frame completes on
        /// about the 500th active frame.
        /// </summary>
        public void UpdateStep()
        {
            if (!IsActive || m_Timer <= 0)
            {
                return;
            }

            // Calls DoComplete directly with skipped false. For an independent hint this returns
            // unless the tutorial is started and finished, but the timer stays spent either way.
            m_Timer -= Time.deltaTime;
            if (m_Timer <= 0)
            {
                DoComplete(false);
            }
        }
    }
}
