/*
 * A tutorial pickup that grants a skill when used. It is interactable only while the local
 * player's tracked quest sits at the matching step. OnInit finds the local player and, unless the
 * "Tutorial" quest is already completed, subscribes to quest step and tracking events so that
 * UpdateInteractivity re-evaluates on each change; OnUninit removes those handlers. Perform grants
 * the skills, fires tutorial events and then switches the object off for good.
 */
using System.Linq;
using UnityEngine;

public class CompleteTutorialStep: Usable
{
    [SerializeField]
    private string _skillID;
    public string SkillID { get { return _skillID; } }

    private UsableCmdRpc _usable;
    private Player _localPlayer;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        _usable = GetComponent<UsableCmdRpc>();
        // The local player is found through the player info whose ClientId matches this client;
        // without one, the object keeps its default state and never subscribes.
        var localPlayerInfo = Locator.ObjectCreator.DirectorReplica.PlayerInfos.FirstOrDefault(inf => inf.ClientId == LocalClient.MyId);
        if (localPlayerInfo == null) return;
        var localPlayer = Locator.ObjectCreator.Get<Player>(localPlayerInfo.PlayerUID);
        if (localPlayer == null) return;
        _localPlayer = localPlayer;

        // A finished tutorial disables the object without subscribing, so it stays off.
        if (localPlayer.QuestSystem.GetQuestById("Tutorial").QuestState == CompletionState.Completed)
        {
            SetUsableEnabled(false);
            return;
        }
        else
        {
            UpdateInteractivity();
            localPlayer.QuestSystem.OnQuestStepComplete += OnQuestStepChanged;
            localPlayer.QuestSystem.OnTrackQuest += OnQuestTracked;
        }
    }

    public override void OnUninit()
    {
        if (_localPlayer != null)
        {
            _localPlayer.QuestSystem.OnQuestStepComplete -= OnQuestStepChanged;
            _localPlayer.QuestSystem.OnTrackQuest -= OnQuestTracked;
        }
    }

    public override bool CanBeUsedBy(Player sender)
    {
        if (!base.CanBeUsedBy(sender))
            return false;

        // Build pickups also check the sender's own tracked step, not only the local enabled
        // state.
        if (_skillID == "Build")
        {
            return (sender.QuestSystem.TrackedQuest?.GetCurrentStep()?.ID == "TGrabShelter");
        }

        return true;
    }

    public override void Perform(KeyValueStorage.UID sender)
    {
        base.Perform(sender);
        var player = Locator.ObjectCreator.Get<Player>(sender);
        player.Control.AuthTakeAction();
        player.Sound.CmdPlay("PickUpTent", 10f);
        // Build is granted on every use, so a Map pickup also teaches Build.
        if (!player.Skills.Learned("Build"))
        {
            player.Skills.AuthAddSkill("Build", 1);
        }

        if (!player.Skills.Learned(_skillID))
        {
            player.Skills.AuthAddSkill(_skillID, 1);
        }

        switch (_skillID)
        {
            case "Build":
                player.NewTutorial.CmdNotifyEvent(new NetObjects.TutorialEvent(NetObjects.TutorialEventType.TakeShelter));
                player.QuestSystem.NotifyEvent(TaskDependency.DependencyType.MouseAction, "GrabShelter");
                break;
            case "Map":
                player.NewTutorial.CmdNotifyEvent(new NetObjects.TutorialEvent(NetObjects.TutorialEventType.TakeMap));
                var coord = TileTemplate.GetIndex(transform.position);
                // Reveals map tiles within radius 3 of the tile under this object, plus the tile
                // with ID "MainQuest-0".
                Locator.ObjectCreator.MapController.OpenTilesByRadius(sender, coord, 3);
                Locator.ObjectCreator.MapController.OpenTile(sender, new Index[] { Locator.World.GetIndexByTileId("MainQuest-0") });
                break;
        }

        // Runs for any skill ID, including IDs that have no switch case.
        DisableShiningAndUseable();
    }

    private void OnQuestStepChanged(string _quest, string _step)
    {
        UpdateInteractivity();
    }

    private void OnQuestTracked(string _quest)
    {
        UpdateInteractivity();
    }

    private void UpdateInteractivity()
    {
        var taskId = _localPlayer?.QuestSystem.TrackedQuest?.GetCurrentStep()?.ID;

        // Skill "Map" with current step "TFindMap" enables the object, while the same step with
        // skill "Build" disables it. Any other skill ID is always disabled.
        var interactable = (_skillID == "Build" && taskId == "TGrabShelter") ||
                      (_skillID == "Map" && taskId == "TFindMap");

        SetUsableEnabled(interactable);
    }

    private void SetUsableEnabled(bool enabled)
    {
        // Toggles this component and the UsableCmdRpc together and sets the highlight to the same
        // state.
        this.enabled = enabled;
        if (_usable != null)
            _usable.enabled = enabled;

        GetComponent<Shining>()?.ActivateShining(enabled);
    }

    private void DisableShiningAndUseable()
    {
        this.enabled = false;

        GetComponent<Shining>().ActivateShining(false);
        if (_usable != null)
            _usable.enabled = false;
    }
}
