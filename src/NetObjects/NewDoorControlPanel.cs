/*
 * A networked control panel that drives one main door and a list of extra doors, with its own lock
 * and two power states. In the PowerOn state, a use first passes the panel's own lock check if the
 * panel is locked. Then, depending on the control mode, it either unlocks the doors or toggles
 * whether each one is open, and plays a sound and shows popups. PowerOff overrides only the visual
 * methods. The panel listens to the main door's open, close and lock events to refresh its hint.
 * It tints one emissive material to show power off, powered and locked, or powered and unlocked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NewNetMsg;

namespace NetObjects {
    public class NewDoorControlPanel : LockableTerminal
    {
        [SerializeField]
        [Header("NewDoorControlPanel")]
        private ControlPanelInitialState m_InitialState;

        /// <summary>
        /// Without m_Door, a use does no door work at all and the hint falls back to the generic
        /// text. The extra doors follow the same command as the main door but never affect the
        /// hint.
        /// </summary>
        [SerializeField] private NewDoor m_Door;
        [SerializeField] private List<NewDoor> m_AdditionalDoors;
        /// <summary>
        /// Unlock mode removes the doors' locks, and Open mode toggles whether each door is open.
        /// Any other value skips the door action, but the sounds and popups still play.
        /// </summary>
        [SerializeField] private NewDoorControlMode m_ControlMode;
        /// <summary>
        /// Emission colors. The first is used while powered off, the second while powered and
        /// locked, and the third while powered and unlocked.
        /// </summary>
        [SerializeField] private Color m_PowerOffColor = new Color(0.35686275f, 0.34509805f, 0.03529412f, 1.0f);
        [SerializeField] private Color m_PowerOnLockedColor = new Color(0.35686275f, 0.03529412f, 0.03529412f, 1.0f);
        [SerializeField] private Color m_PowerOffActiveColor = new Color(0.03529412f, 0.35686275f, 0.03529412f, 1.0f);
        
        [Space]
        [SerializeField] private string m_RegularStateSound = "TerminalAction";
        [SerializeField] private string m_AccessGrantedSound = "TerminalError";
        [SerializeField] private string m_AccessDeniedSound = "TerminalError";
        [SerializeField] private float m_SoundRadius = 15.0f;
        
        [Space]
        [SerializeField] private string m_DoorUnlockedPopupKey;
        [SerializeField] private string m_AccessGrantedPopupKey;
        [SerializeField] private string m_AccessDeniedPopupKey;
        
        [Space]
        [SerializeField] private string m_ChangableMaterialName;
        private Material m_ChangableMaterial;

        private Collider m_Collider;
        
        /// <summary>
        /// The hint describes the door action. In Unlock mode it reads "Open" while the main door
        /// is locked and "Close" otherwise. In Open mode it offers the opposite of the door's
        /// current state. With no door or any other mode, it gives the generic terminal text.
        /// </summary>
        public override string HintText
        {
            get
            {
                if (m_Door == null)
                    return "Terminal:DoorTerminal";
                
                switch (m_ControlMode)
                {
                    case NewDoorControlMode.Unlock:
                        return m_Door.IsLocked ? "Dialog:Door:Open" : "Dialog:Door:Close";
                    case NewDoorControlMode.Open:
                        return m_Door.IsOpened ? "Dialog:Door:Close" : "Dialog:Door:Open";
                }

                return "Terminal:DoorTerminal";
            }
        }

        /// <summary>
        /// Places the hint half a unit above the panel.
        /// </summary>
        public override Vector3 HintOffset => Vector3.up * 0.5f;

        public INewTerminalState PowerOffState => GetStateById("PowerOff");
        public INewTerminalState PowerOnState => GetStateById("PowerOn");

        /// <summary>
        /// Same pattern as the door: the keys come from each state's Id and must match "PowerOff"
        /// and "PowerOn" in the lookups above.
        /// </summary>
        protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
        {
            get
            {
                INewTerminalState powerOff = new PowerOff(this);
                INewTerminalState powerOn = new PowerOn(this);

                return new Dictionary<string, INewTerminalState>
                {
                    {powerOff.Id, powerOff},
                    {powerOn.Id, powerOn}
                };
            }
        }
        
        /// <summary>
        /// The panel accepts items only while powered.
        /// </summary>
        protected override bool IsUsedWithItem => State.IsEqual(PowerOnState);

        /// <summary>
        /// Cached lazily; it is used only to pick the drop position for returned items.
        /// </summary>
        private Collider Collider => m_Collider != null ? m_Collider : m_Collider = GetComponent<Collider>();

        public override void CreateInitialData()
        {
            base.CreateInitialData();

            SetInitalState(m_InitialState == ControlPanelInitialState.PowerOn ? PowerOnState : PowerOffState);
        }

        /// <summary>
        /// Only the main door is watched; the extra doors do not refresh the hint. OnUninit removes
        /// the same three handlers, and the two methods must stay paired.
        /// </summary>
        public override void OnInit(bool hasAuthority)
        {
            base.OnInit(hasAuthority);

            if (m_Door == null)
                return;

            m_Door.DoorOpened += ForceHintUpdate;
            m_Door.DoorClosed += ForceHintUpdate;
            m_Door.LockStateChanged += ForceHintUpdate;
        }

        public override void OnUninit()
        {
            base.OnUninit();

            if (m_Door == null)
                return;

            m_Door.DoorOpened -= ForceHintUpdate;
            m_Door.DoorClosed -= ForceHintUpdate;
            m_Door.LockStateChanged -= ForceHintUpdate;
        }

        /// <summary>
        /// The material is looked up before the base call, so if that call refreshes visuals,
        /// SetColor already has a material to tint.
        /// </summary>
        protected override void OnEnabledAndInitialized(bool hasAuthority)
        {
            InitChangableMaterial();
            
            base.OnEnabledAndInitialized(hasAuthority);
        }

        /// <summary>
        /// Acts only from PowerOff, and CmdPowerOff only from PowerOn; other states are ignored.
        /// </summary>
        public void CmdPowerOn()
        {
            if (State.IsEqual(PowerOffState))
                CmdSetState(PowerOnState);
        }

        public void CmdPowerOff()
        {
            if (State.IsEqual(PowerOnState))
                CmdSetState(PowerOffState);
        }

        /// <summary>
        /// The lock tint applies only while powered, so a powered-off panel keeps its power-off
        /// color.
        /// </summary>
        protected override void VisualLock()
        {
            base.VisualLock();

            if (!State.IsEqual(PowerOffState))
                SetColor(m_PowerOnLockedColor);
        }

        protected override void VisualUnlock()
        {
            base.VisualUnlock();

            if (!State.IsEqual(PowerOffState))
                SetColor(m_PowerOffActiveColor);
        }

        /// <summary>
        /// Renderer.materials returns per-renderer material instances, whose names carry the "
        /// (Instance)" suffix, so the configured name is compared with that suffix added. The first
        /// match wins. A missing name, renderer or match leaves the material null, and SetColor
        /// then does nothing.
        /// </summary>
        private void InitChangableMaterial()
        {
            if (string.IsNullOrEmpty(m_ChangableMaterialName))
                return;
            
            Renderer renderer = GetComponent<Renderer>();
            if (renderer == null)
                return;
            
            var materials = renderer.materials;

            foreach (var material in materials)
            {
                if (material.name == m_ChangableMaterialName + " (Instance)")
                {
                    m_ChangableMaterial = material;
                    break;
                }
            }
        }

        /// <summary>
        /// Powered off gives the off color. Powered gives the locked or unlocked color, based on
        /// the panel's own lock, not the door's. Both states use this on entry and on refresh.
        /// </summary>
        private void UpdateColorDependedOnLockedState()
        {
            if (State.IsEqual(PowerOffState))
            {
                SetColor(m_PowerOffColor);
                return;
            }

            SetColor(IsLocked ? m_PowerOnLockedColor : m_PowerOffActiveColor);
        }


        /// <summary>
        /// Writes only the _EmissionColor property of the found material.
        /// </summary>
        private void SetColor(Color p_Color)
        {
            if (m_ChangableMaterial == null)
                return;
            
            m_ChangableMaterial.SetColor("_EmissionColor", p_Color);
        }

        /// <summary>
        /// Does nothing without authority, and logs an error if the Sound component is missing.
        /// </summary>
        private void AuthPlaySound(string sound)
        {
            if (!HasAuthority)
                return;

            if (Sound != null)
                Sound.CmdPlay(sound, m_SoundRadius);
            else
                Debug.LogError("ControlPanel has missing sound component!");
        }

        #region States
        /// <summary>
        /// The PowerOff state only recolors the panel on entry and on refresh.
        /// </summary>
        public class PowerOff : NewTerminalState<NewDoorControlPanel>
        {
            public PowerOff(NewDoorControlPanel terminal) : base(terminal)
            {
            }

            public override string Id => "PowerOff";

            public override void VisualEnterState()
            {
                base.VisualEnterState();

                Terminal.UpdateColorDependedOnLockedState();
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();

                Terminal.UpdateColorDependedOnLockedState();
            }
        }

        public class PowerOn : NewTerminalState<NewDoorControlPanel>
        {
            public PowerOn(NewDoorControlPanel terminal) : base(terminal)
            {
            }

            public override string Id => "PowerOn";

            public override void VisualEnterState()
            {
                base.VisualEnterState();

                Terminal.UpdateColorDependedOnLockedState();
            }

            /// <summary>
            /// Nothing happens without a main door. A locked panel first tries an unlock by the
            /// sender. Success runs the mode action, then the granted sound and popup; failure
            /// gives the denied sound and popup. An unlocked panel runs the mode action with the
            /// regular sound. In Unlock mode, if the main door is unlocked but one extra door is
            /// locked, every door still gets CmdSetLockState(false), and the door-unlocked popup
            /// shows. On the locked path, the granted popup then shows as well.
            /// </summary>
            public override void AuthPerformState(KeyValueStorage.UID sender)
            {
                base.AuthPerformState(sender);

                if (!HasAuthority)
                    return;

                if (Terminal.m_Door != null)
                {
                    if (Terminal.IsLocked)
                    {
                        if (Terminal.AuthTryToSetLockedBySender(false, sender))
                        {
                            switch (Terminal.m_ControlMode)
                            {
                                case NewDoorControlMode.Unlock:
                                    if (Terminal.m_Door.IsLocked
                                        || Terminal.m_AdditionalDoors.Any(door => door.IsLocked))
                                    {
                                        Terminal.m_Door.CmdSetLockState(false);
                                    
                                        foreach (var door in Terminal.m_AdditionalDoors)
                                        {
                                            door.CmdSetLockState(false);
                                        }
                                        Terminal.ShowPopupViaRpc(Terminal.m_DoorUnlockedPopupKey);
                                    }

                                    break;
                                case NewDoorControlMode.Open:
                                    // Each door is toggled on its own, so doors in mixed states
                                    // swap states rather than all ending the same. A closed,
                                    // locked door only plays its stuck sound.
                                    Terminal.m_Door.CmdSwitchOpenState();
                                
                                    foreach (var door in Terminal.m_AdditionalDoors)
                                    {
                                        door.CmdSwitchOpenState();
                                    }
                                
                                    break;
                            }

                            Terminal.AuthPlaySound(Terminal.m_AccessGrantedSound);
                            Terminal.ShowPopupViaRpc(Terminal.m_AccessGrantedPopupKey);
                        }
                        else
                        {
                            Terminal.AuthPlaySound(Terminal.m_AccessDeniedSound);
                            Terminal.ShowPopupViaRpc(Terminal.m_AccessDeniedPopupKey);
                        }
                    }
                    else
                    {
                        switch (Terminal.m_ControlMode)
                        {
                            case NewDoorControlMode.Unlock:
                                if (Terminal.m_Door.IsLocked
                                    || Terminal.m_AdditionalDoors.Any(door => door.IsLocked))
                                {
                                    Terminal.m_Door.CmdSetLockState(false);
                                    
                                    foreach (var door in Terminal.m_AdditionalDoors)
                                    {
                                        door.CmdSetLockState(false);
                                    }
                                    Terminal.ShowPopupViaRpc(Terminal.m_DoorUnlockedPopupKey);
                                }

                                break;
                            case NewDoorControlMode.Open:
                                Terminal.m_Door.CmdSwitchOpenState();
                                
                                foreach (var door in Terminal.m_AdditionalDoors)
                                {
                                    door.CmdSwitchOpenState();
                                }
                                
                                break;
                        }
                        
                        Terminal.AuthPlaySound(Terminal.m_RegularStateSound);
                    }
                }
            }

            public override void AuthPerformStateWithItem(KeyValueStorage.UID sender, Item item)
            {
                base.AuthPerformStateWithItem(sender, item);

                if (!HasAuthority)
                    return;

                // Without a matching player, nothing happens and the item is not handed back.
                Player player = Terminal.Locator.ObjectCreator.Get<Player>(sender);

                if (player == null)
                    return;
                
                // Returned items drop at the point on the panel's collider bounds closest to the
                // player, or at the panel's position if there is no collider.
                Vector3 dropPosition = Terminal.Collider != null ? Terminal.Collider.ClosestPointOnBounds(player.Position) : Terminal.transform.position;

                // If the panel is locked, the item tries to unlock it; items handed back by the
                // helper go to the player. Success plays the granted sound, and failure plays
                // nothing. If the panel is unlocked, the item is simply returned unused.
                if (Terminal.IsLocked)
                {
                    if (Terminal.AuthTryToSetLockedBySenderWithItem(false, sender, item, (i) => { player.Inventory.SendCommand(new InvAddOrThrowCmd { Item = i, DropPosition = dropPosition }); }))
                    {
                        Terminal.AuthPlaySound(Terminal.m_AccessGrantedSound);
                    }
                }
                else
                {
                    player.Inventory.SendCommand(new InvAddOrThrowCmd { Item = item, DropPosition = dropPosition });
                }
            }

            public override void UpdateVisualState()
            {
                base.UpdateVisualState();
                Terminal.UpdateColorDependedOnLockedState();
            }
        }
        #endregion
    }
}
