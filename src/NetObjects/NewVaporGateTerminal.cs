/*
 * Drives a gate terminal with two states. Wait checks once per second, on the authority, whether
 * the TwilightZone quest task M3Purpose6 is completed, then switches to Active. Entering Active
 * opens m_Gate, activates each listed light and shows a gate-opened popup. Using the terminal only
 * shows a popup: m_GateClosedPopup while waiting, or m_GateAlreadyOpenedPopup once active. On the
 * visual side the emission color is red in Wait and green in Active.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace NetObjects
{
    [RequireComponent(typeof(MaterialColorChanger))]
    public class NewVaporGateTerminal : NewTerminal
    {
        [SerializeField] private NewDoor m_Gate;

        [SerializeField] private List<WendigoBasementLight> m_Lights;

        [SerializeField]
        [Space]
        private string m_GateClosedPopup;
        
        [SerializeField]
        private string m_GateAlreadyOpenedPopup;

        private MaterialColorChanger m_MaterialColorChanger;

        private INewTerminalState WaitState => GetStateById(Wait.ID);

        private INewTerminalState ActiveState => GetStateById(Active.ID);

        /// <summary>
        /// Fetched with GetComponent on first use and cached in m_MaterialColorChanger;
        /// RequireComponent on the class keeps one on the object.
        /// </summary>
        private MaterialColorChanger MaterialColorChanger => m_MaterialColorChanger ?? (m_MaterialColorChanger = GetComponent<MaterialColorChanger>());

        /// <summary>
        /// Each read creates new Wait and Active instances, keyed by Id.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator => new INewTerminalState[]
        {
            new Wait(this),
            new Active(this),
        }.ToDictionary(i => i.Id);

        
        public class Wait : NewTerminalState<NewVaporGateTerminal>
        {
            public const string ID = "Wait";
            
            public const float UPDATE_PERIOD = 1f;
            
            public override string Id => ID;

            /// <summary>
            /// Starts at 0, so the first check runs once Time.time reaches 1. For example, frames
            /// at 0.4 and 0.9 are skipped, and a frame at 1.02 checks and stores 1.02.
            /// </summary>
            private float m_LastUpdateTime;

            public Wait(NewVaporGateTerminal terminal) : base(terminal) { }

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                Terminal.ShowPopupViaRpc(Terminal.m_GateClosedPopup, 1.5f);
            }

            public override void OnUpdate()
            {
                base.OnUpdate();
                
                // The period is tracked on every peer, but only the authority queries the quest
                // system.
                if (Time.time - m_LastUpdateTime >= UPDATE_PERIOD)
                {
                    m_LastUpdateTime = Time.time;
                    if (HasAuthority)
                    {
                        bool task = Locator.QuestSystem.IsTaskCompleted("TwilightZone", "M3Purpose6");
                        if (task)
                            Terminal.AuthSetState(Terminal.ActiveState);
                    }
                }
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                
                // The color is set on entry and again in UpdateVisualState, so red is applied
                // through either call.
                Terminal.MaterialColorChanger.MaterialEmissionColor = Color.red;
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Color.red;
            }
        }

        public class Active : NewTerminalState<NewVaporGateTerminal>
        {
            public const string ID = "Active";
            
            public override string Id => ID;

            public Active(NewVaporGateTerminal terminal) : base(terminal) { }

            public override void AuthEnterState()
            {
                base.AuthEnterState();
                
                // Opening the gate, activating the lights and showing the popup happen once, on
                // the authority, when entering Active.
                Terminal.m_Gate.CmdOpen();

                foreach (WendigoBasementLight light in Terminal.m_Lights)
                {
                    light.CmdActivate();
                }
                
                Terminal.ShowPopupViaRpc("Dialog:M3MilitaryTown:GateTerminal_GateOpened", 1.5f);
            }

            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);
                // Performing after activation only reports that the gate is already open.
                Terminal.ShowPopupViaRpc(Terminal.m_GateAlreadyOpenedPopup, 1.5f);
            }

            public override void VisualEnterState()
            {
                base.VisualEnterState();
                
                Terminal.MaterialColorChanger.MaterialEmissionColor = Color.green;
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.MaterialColorChanger.MaterialEmissionColor = Color.green;
            }
        }
    }
}
