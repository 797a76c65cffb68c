/*
 * Runs a ropeway station with two states, Broken and Active, on the shared terminal state machine.
 * The start state comes from the serialized m_InitialState. Broken moves itself to Active once
 * every linked RopewayBrokenElement reports repaired. Using the terminal while Broken shows a
 * repair-required popup, sends the user a one-time thought and raises a quest event. Using it
 * while Active teleports the user to a tile picked by id, plus a fixed offset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NewNetMsg;

namespace NetObjects
{
    [RequireComponent(typeof(Sound))]
    public class KennicottRopeway : NewTerminal
    {
        [SerializeField]
        private List<RopewayBrokenElement> m_BrokenElements;

        [SerializeField]
        [Space]
        private RopewayState m_InitialState;

        [SerializeField]
        private string m_DestinationTileId;

        [SerializeField]
        private Vector3 m_TeleportOffset;

        [SerializeField]
        [Space]
        private string m_RepairRequiredPopup;

        [SerializeField]
        private string m_TeleportSound;

        [SerializeField]
        private string m_HintText;

        /// <summary>
        /// Returns the serialized hint string as is.
        /// </summary>
        public override string HintText
        {
            get
            {
                return this.m_HintText;
            }
        }

        protected override Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState> StatesRegisterCreator
        {
            get
            {
                NewTerminal<NewTerminalData>.INewTerminalState broken = new KennicottRopeway.Broken(this);
                NewTerminal<NewTerminalData>.INewTerminalState active = new KennicottRopeway.Active(this);
                return new Dictionary<string, NewTerminal<NewTerminalData>.INewTerminalState>
                {
                    {
                        broken.Id,
                        broken
                    },
                    {
                        active.Id,
                        active
                    }
                };
            }
        }

        private NewTerminal<NewTerminalData>.INewTerminalState BrokenState
        {
            get
            {
                return this.GetStateById("Broken");
            }
        }

        private NewTerminal<NewTerminalData>.INewTerminalState ActiveState
        {
            get
            {
                return this.GetStateById("Active");
            }
        }

        public override void CreateInitialData()
        {
            base.CreateInitialData();
            // The enum member's name is used as the state id. RopewayState names must match
            // "Broken" and "Active" exactly for a state to be found.
            this.SetInitalState(this.GetStateById(this.m_InitialState.ToString()));
        }

        public class Broken : NewTerminal<NewTerminalData>.NewTerminalState<KennicottRopeway>
        {
            public Broken(KennicottRopeway terminal) : base(terminal)
            {
            }

            public override string Id
            {
                get
                {
                    return "Broken";
                }
            }

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                this.Terminal.ShowPopupViaRpc(this.Terminal.m_RepairRequiredPopup, 1.5f);
                // Only the sender gets this thought, and Once is set on it.
                this.Terminal.SendCommand<Transport.ThinkCmdMsg>(new Transport.ThinkCmdMsg
                {
                    Receiver = (uint)sender,
                    Once = true,
                    ThinkId = "Mind:Kennicott:TeleportBroken"
                });
                // This event is raised on every use while Broken, not only the first.
                Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M3TryTeleport"));
            }

            public override void OnUpdate()
            {
                base.OnUpdate();
                // Checked on every update with authority. An empty element list counts as
                // repaired, so a ropeway with no broken elements turns Active on its first update.
                if (this.HasAuthority && (this.Terminal.m_BrokenElements.Count == 0 || this.Terminal.m_BrokenElements.All((RopewayBrokenElement el) => el.IsRepaired)))
                {
                    this.Terminal.AuthSetState(this.Terminal.ActiveState);
                }
            }
        }

        public class Active : NewTerminal<NewTerminalData>.NewTerminalState<KennicottRopeway>
        {
            public Active(KennicottRopeway terminal) : base(terminal)
            {
            }

            public override string Id
            {
                get
                {
                    return "Active";
                }
            }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                // Fires on each entry into Active.
                Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("M3Repair"));
            }

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                // The teleport sound is played selectively, with the sender as target.
                this.Terminal.Sound.AuthPlaySelectively(this.Terminal.m_TeleportSound, sender, 10f, true);
                // The destination is the tile's position plus m_TeleportOffset. A tile at (100, 0,
                // 200) with offset (0, 1, 0) gives (100, 1, 200).
                Vector3 vpos = TileTemplate.GetPosition(Locator.World.GetIndexByTileId(this.Terminal.m_DestinationTileId)) + this.Terminal.m_TeleportOffset;
                // Only the sender is moved, and its rotation is reset to identity whichever way it
                // was facing.
                this.Terminal.SendCommand<SetTransformCmd>(new SetTransformCmd
                {
                    Receiver = (uint)sender,
                    Position = vpos,
                    Rotation = Quaternion.identity
                });
            }
        }
    }
}
