/*
 * Generator terminal. The first use moves it from Inactive to Active. Entering Active notifies the
 * quest system, activates the security computer, deletes the two spawned entities, and starts the
 * pump sound and popup. S2GeneratorScriptData keeps those entities' UIDs, which the spawner fills
 * in through S2GeneratorSetEntitiesCmd. On clients, Active plays the water animation (or hides the
 * water outright on refresh) and switches footstep surfaces to concrete.
 */
using Transport;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NetObjects;

public sealed class S2GeneratorScriptData : NewTerminalData
{
    /// <summary>
    /// Set by ReceiveSetEntityCmd and read by Active.AuthEnterState to delete the spawned objects.
    /// They are written as packed uints, so the read order must match the write order.
    /// </summary>
    public KeyValueStorage.UID Entity;
    public KeyValueStorage.UID Entity2;

    public override NetDataType DataType => NetDataType.S2GeneratorScript;

    public override void Serialize(NetworkWriter writer)
    {
        base.Serialize(writer);
        writer.WritePackedUInt32(Entity);
        writer.WritePackedUInt32(Entity2);
    }

    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        base.Deserialize(reader, formatVersion);
        Entity = reader.ReadPackedUInt32();
        Entity2 = reader.ReadPackedUInt32();
    }
}

public class S2GeneratorScript : NewTerminal<S2GeneratorScriptData>
{
    [SerializeField]
    private S2SecurityComputer securityPC;

    private MaterialColorChanger m_ColorChanger;
    /// <summary>
    /// Looked up on first use and then cached.
    /// </summary>
    private MaterialColorChanger ColorChanger => m_ColorChanger ?? (m_ColorChanger = GetComponent<MaterialColorChanger>());

    public override string HintText => "Terminal:GeneratorRestart";

    [SerializeField]
    private GameObject water;
    [SerializeField] private StepToggler stepToggler;

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterCommandHandler<S2GeneratorSetEntitiesCmd>(ReceiveSetEntityCmd);
    }

    /// <summary>
    /// Copies only UIDs that pass IsValid, so the spawner's two single-field commands can arrive in
    /// either order without clearing each other, as long as the unset field fails that check.
    /// </summary>
    private void ReceiveSetEntityCmd(S2GeneratorSetEntitiesCmd cmd)
    {
        if (cmd.Entity.IsValid)
        {
            Data.Entity = cmd.Entity;
        }
        if (cmd.Entity2.IsValid)
        {
            Data.Entity2 = cmd.Entity2;
        }
        SetDirty();
    }

    public INewTerminalState InactiveState => GetStateById("Inactive");

    public INewTerminalState ActiveState => GetStateById("Active");

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator => new Dictionary<string, INewTerminalState>
	{
		{
			new Inactive(this).Id,
			new Inactive(this)
		},
		{
			new Active(this).Id,
			new Active(this)
		}
	};


    /// <summary>
    /// Waits 15 seconds, then sets every FootSteps under a collider in the toggler's trigger list
    /// to concrete. Colliders destroyed in the meantime test false and are skipped.
    /// </summary>
    private IEnumerator ChangeFootsteps()
    {
        yield return new WaitForSeconds(15f);
        foreach (Collider collider in stepToggler.TriggerList)
        {
            if (collider)
            {
                FootSteps componentInChildren = collider.GetComponentInChildren<FootSteps>();
                if (componentInChildren != null)
                {
                    componentInChildren.type = StepType.Concrete;
                }
            }
        }
    }
    private class Inactive : NewTerminalState<S2GeneratorScript>
    {
        public override string Id => "Inactive";

        public Inactive(S2GeneratorScript terminal)
            : base(terminal)
        {
        }

        /// <summary>
        /// Any use while Inactive switches to Active; entering Active does the real work.
        /// </summary>
        public override void AuthPerformState(KeyValueStorage.UID sender)
        {
            base.AuthPerformState(sender);
            Terminal.AuthSetState(Terminal.ActiveState);
        }
    }

    private class Active : NewTerminalState<S2GeneratorScript>
    {
        public override string Id => "Active";

        public Active(S2GeneratorScript terminal) : base(terminal)
        {
        }

        public override void AuthEnterState()
        {
            base.AuthEnterState();
            Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("S2Generator"));
            // Hands off to S2SecurityComputer, whose Active perform unlocks the next doors.
            Terminal.securityPC.SendSetStateCmd(TerminalState.Active);
            Terminal.Locator.ObjectCreator.RequestDelete(Data.Entity, 0f);
            Terminal.Locator.ObjectCreator.RequestDelete(Data.Entity2, 0f);
            Terminal.Sound.CmdPlay("WaterGenerator", 40f, true, false);
            Terminal.ShowPopupViaRpc("Dialog:S2MassGrave:GeneratorPump", 1.5f);
        }

        /// <summary>
        /// Using the generator again once it is running only shows the restarted popup.
        /// </summary>
        public override void AuthPerformState(KeyValueStorage.UID sender)
        {
            base.AuthPerformState(sender);
            Terminal.ShowPopupViaRpc("Dialog:S12HomeSweetHome:GeneratorRestarted", 1.5f);
        }

        public override void VisualEnterState()
        {
            base.VisualEnterState();
            Terminal.water.GetComponent<Animation>().Play();
            Terminal.stepToggler.type = StepType.Concrete;
            Terminal.StartCoroutine(Terminal.ChangeFootsteps());
            Terminal.ColorChanger.SetEmissionColor(Color.green);
        }

        /// <summary>
        /// Refresh path: applies the end result directly, hiding the water instead of animating it,
        /// then runs the footstep change again.
        /// </summary>
        public override void UpdateVisualState()
        {
            base.UpdateVisualState();
            Terminal.water.SetActive(false);
            Terminal.stepToggler.type = StepType.Concrete;
            Terminal.StartCoroutine(Terminal.ChangeFootsteps());
            Terminal.ColorChanger.SetEmissionColor(Color.green);
        }
    }
}
