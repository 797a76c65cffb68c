/*
 * Single-use pickup. In TouchMe, a player using it gets a quest item, a pickup notice and a
 * thought, and the terminal switches to Used, which calls the linked ZombiesAttractor and hides
 * the mesh. CanBeUsedBy allows use only while in TouchMe.
 */
using System.Collections.Generic;
using UnityEngine;
using NewNetMsg;

namespace NetObjects {
  public class SomethingUsableInSchool : NewTerminal {
    [SerializeField] private ZombiesAttractor m_Attractor;
    [SerializeField] private string m_ItemId;
    [SerializeField] private MeshRenderer m_Renderer;

    public override bool CanBeUsedBy(Player sender) {
      var b = base.CanBeUsedBy(sender);
      if (!b) {
        return false;
      }

      // Once the base checks pass, use is allowed only in TouchMe, so a second use is refused.
      return State.IsEqual(TouchMeState);
    }

    protected override Dictionary<string, INewTerminalState> StatesRegisterCreator {
      get {
        var touchMeState = new TouchMe(this);
        var usedState = new Used(this);

        return new Dictionary<string, INewTerminalState> {
          { touchMeState.Id, touchMeState },
          { usedState.Id, usedState },
        };
      }
    }

    private INewTerminalState TouchMeState { get { return GetStateById("TouchMe"); } }
    private INewTerminalState UsedState { get { return GetStateById("Used"); } }

    public class TouchMe : NewTerminalState<SomethingUsableInSchool> {
      public override string Id { get { return "TouchMe"; } }

      public TouchMe(SomethingUsableInSchool terminal) : base(terminal) { }

      public override void AuthPerformState(KeyValueStorage.UID sender) {
        base.AuthPerformState(sender);

        // Resolves the sender UID to a Player. If none is found, nothing changes and the item
        // stays available.
        var receiver = Terminal.Locator.ObjectCreator.Get<Player>(sender);
        if (receiver == null) {
          return;
        }

        Terminal.AuthSetState(Terminal.UsedState);
        // The item is added to the quest system and a pickup event is raised before the player is
        // told about the pickup.
        Terminal.Locator.QuestSystem.AddQuestItem(new Item(Terminal.m_ItemId));
        Terminal.Locator.QuestSystem.NotifyEvent(new QuestEvent.PickUp(Terminal.m_ItemId));
        receiver.SendCommand(new ItemPickupedNotifyCmd { Item = new Item(Terminal.m_ItemId) });

        Terminal.SendCommand(new Transport.ThinkCmdMsg { Receiver = sender, Once = true, ThinkId = "Mind:Kennicott:SchoolRing" });
      }

      public override void UpdateVisualState() {
        base.UpdateVisualState();

        // On refresh the mesh stays visible while the item is still available.
        Terminal.m_Renderer.enabled = true;
      }
    }

    public class Used : NewTerminalState<SomethingUsableInSchool> {
      public override string Id { get { return "Used"; } }

      public Used(SomethingUsableInSchool terminal) : base(terminal) { }

      public override void AuthEnterState() {
        base.AuthEnterState();

        // Calls Perform on the linked attractor once, on entering Used.
        Terminal.m_Attractor.Perform();
      }

      public override void VisualEnterState() {
        base.VisualEnterState();

        Terminal.m_Renderer.enabled = false;
      }

      public override void UpdateVisualState() {
        base.UpdateVisualState();

        Terminal.m_Renderer.enabled = false;
      }
    }
  }
}
