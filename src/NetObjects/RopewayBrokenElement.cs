/*
 * Repair point that counts down required detail items. Using it while Broken consumes held quest
 * items, shows a popup for how many are still missing, and switches to Repaired when none are
 * left. DetailsLeft travels in the synced terminal data and starts at 3 from CreateInitialData.
 * Repaired plays a sound on entry via AuthEnterState and shows a local popup in VisualEnterState.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NetObjects {
  public class RopewayBrokenElementData : NewTerminalData {

    /// <summary>
    /// Number of details still needed, counting down from 3 to 0. It is serialized after the base
    /// fields.
    /// </summary>
    public int DetailsLeft;

    public override NetDataType DataType { get { return NetDataType.RopewayBrokenElementData; } }

    public override void Deserialize(Transport.NetworkReader reader, KeyValueStorage.FormatVersion formatVersion) {
      base.Deserialize(reader, formatVersion);
      DetailsLeft = reader.ReadInt32();
    }

    public override void Serialize(Transport.NetworkWriter writer) {
      base.Serialize(writer);
      writer.Write(DetailsLeft);
    }
  }


  [RequireComponent(typeof(Sound))]
  public class RopewayBrokenElement : NewTerminal<RopewayBrokenElementData> {

    #region serialized fields

    [SerializeField] private string m_DetailItemId;

    [Space]
    [SerializeField] private string m_DetailRequiredPopup3Left;
    [SerializeField] private string m_DetailRequiredPopup2Left;
    [SerializeField] private string m_DetailRequiredPopup1Left;
    [SerializeField] private string m_SuccessfulRepairPopup;
    [SerializeField] private string m_SuccessfulRepairMind;
    [SerializeField] private string m_SuccessfulRepairSound;

    [Space]
    [SerializeField] private string m_HintText;
    [SerializeField] private Transform m_HintTransformNullable;

    #endregion

    public override string HintText { get { return m_HintText; } }
    public override Transform HintTransform { get { return m_HintTransformNullable; } }
    public bool IsRepaired { get { return State.IsEqual(RepairedState); } }

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator {
      get {
        var brokenState = new Broken(this);
        var repairedState = new Repaired(this);

        return new Dictionary<string, INewTerminalState> {
          { brokenState.Id, brokenState },
          { repairedState.Id, repairedState },
        };
      }
    }

    private INewTerminalState BrokenState { get { return GetStateById("Broken"); } }
    private INewTerminalState RepairedState { get { return GetStateById("Repaired"); } }

    public override void CreateInitialData() {
      base.CreateInitialData();

      // Three details are required, and the popup switch in Broken has texts only for 1 to 3.
      Data.DetailsLeft = 3;
    }

    #region states

    public class Broken : NewTerminalState<RopewayBrokenElement> {
      public override string Id { get { return "Broken"; } }

      public Broken(RopewayBrokenElement terminal) : base(terminal) { }

      public override void AuthPerformState(KeyValueStorage.UID sender) {
        base.AuthPerformState(sender);

        // A value still at 3 means no detail has been used yet, so the first-try thought and quest
        // event are sent before anything is consumed.
        if (Data.DetailsLeft == 3) {
          Terminal.SendCommand(new Transport.ThinkCmdMsg { Receiver = sender, Once = true, ThinkId = "Mind:Kennicott:GeneratorBroken" });
          Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M3TryRepair"));
        }

        // Consumes as many held items as it can in one use. For example, with DetailsLeft at 3 and
        // two items held, two are consumed, DetailsLeft becomes 1, and the loop ends when
        // ConsumeQuestItem returns false. SetDirty marks each change for sync.
        while (Data.DetailsLeft > 0 && Locator.QuestSystem.ConsumeQuestItem(Terminal.m_DetailItemId)) {
          Data.DetailsLeft--;
          SetDirty("Detail consumed");
        }

        if (Data.DetailsLeft > 0) {
          var message = string.Empty;

          // Picks the popup for the remaining count; any other value leaves the message empty.
          switch (Data.DetailsLeft) {
            case 1: message = Terminal.m_DetailRequiredPopup1Left; break;
            case 2: message = Terminal.m_DetailRequiredPopup2Left; break;
            case 3: message = Terminal.m_DetailRequiredPopup3Left; break;
          }

          Terminal.ShowPopupViaRpc(message);
        } else {
          // The state change is made before the thought command and the quest event are sent.
          Terminal.AuthSetState(Terminal.RepairedState);

          if (!string.IsNullOrEmpty(Terminal.m_SuccessfulRepairMind)) {
            Terminal.SendCommand(new Transport.ThinkCmdMsg { Receiver = sender, ThinkId = Terminal.m_SuccessfulRepairMind, Once = false });
          }

          Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M3Repaired"));
        }
      }
    }

    public class Repaired : NewTerminalState<RopewayBrokenElement> {
      public override string Id { get { return "Repaired"; } }

      public Repaired(RopewayBrokenElement terminal) : base(terminal) { }

      public override void AuthEnterState() {
        base.AuthEnterState();

        // An empty sound id skips the sound, and VisualEnterState applies the same rule to the
        // popup.
        if (!string.IsNullOrEmpty(Terminal.m_SuccessfulRepairSound)) {
          Terminal.Sound.CmdPlay(Terminal.m_SuccessfulRepairSound, 10f);
        }
      }

      public override void VisualEnterState() {
        base.VisualEnterState();

        if (!string.IsNullOrEmpty(Terminal.m_SuccessfulRepairPopup)) {
          Terminal.ShowPopupLocal(Terminal.m_SuccessfulRepairPopup);
        }
      }
    }

    #endregion
  }
}
