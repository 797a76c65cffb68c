/*
 * Shows and edits the keyboard binding of one input action through the mapping controller's key
 * bind manager. The constructor loads the bound key and then subscribes to the manager's update
 * events, which keep Selected in sync; Apply writes the chosen key back. DoDispose must run to
 * remove both handlers, or the manager keeps calling into a discarded option. Increase and
 * Decrease do nothing, so the key changes only through Selected or those events.
 */
using BrandNewUI;
using UnityEngine;

public class KeyOption : Option
{
    /// <summary>
    /// The action whose binding this option holds; the event handlers compare against it.
    /// </summary>
    public readonly InputAction action;
    private MappingController m_MappingController;
    /// <summary>
    /// Backing field of Selected; assigning it directly would skip UpdateValue.
    /// </summary>
    private VirtualKeyCode selected;

    public override string Name
    {
        get
        {
            // Maps each action to its localized label key. Some labels differ from the action
            // name, e.g. LeftAction shows the Attack text and RightAction the Throw text.
            switch(action)
            {
                case InputAction.Build:
                    return "Options:Controls:Build".T();
                case InputAction.Chat:
                    return "Options:Controls:Chat".T();
                case InputAction.Down:
                    return "Options:Controls:Down".T();
                case InputAction.Equipment:
                    return "Options:Controls:Equipment".T();
                case InputAction.Journal:
                    return "Options:Controls:Journal".T();
                case InputAction.Left:
                    return "Options:Controls:Left".T();
                case InputAction.LeftAction:
                    return "Options:Controls:Attack".T();
                case InputAction.Map:
                    return "Options:Controls:Map".T();
                case InputAction.MoveToCursor:
                    return "Options:Controls:MoveToCursor".T();
                case InputAction.OpenInventory:
                    return "Options:Controls:ExpandInventory".T();
                case InputAction.PlayerList:
                    return "Options:Controls:PlayerList".T();
                case InputAction.Right:
                    return "Options:Controls:Right".T();
                case InputAction.RightAction:
                    return "Options:Controls:Throw".T();
                case InputAction.RotateLeft:
                    return "Options:Controls:RotateLeft".T();
                case InputAction.RotateRight:
                    return "Options:Controls:RotateRight".T();
                case InputAction.Sprint:
                    return "Options:Controls:Sprint".T();
                case InputAction.ToggleInventoryOrSwapWeapon:
                    return "Options:Controls:SwapWeapons".T();
                case InputAction.Up:
                    return "Options:Controls:Up".T();
                case InputAction.Use:
                    return "Options:Controls:Use".T();
                case InputAction.Drop:
                    return "Options:Controls:Drop".T();
                case InputAction.LockTarget:
                    return "Options:Controls:LockTarget".T();
                case InputAction.PickNextTarget:
                    return "Options:Controls:PickNextTarget".T();
                // This label comes from a key under MainMenu:Options rather than Options:Controls.
                case InputAction.MapLegeng:
                    return "MainMenu:Options:MapLegend".T();
                case InputAction.QuickAction:
                    return "Options:Controls:QuickAction".T();

                // Slot actions share one localized word with the slot number appended
                // untranslated, e.g. Slot3 gives the Slot text followed by " 3".
                case InputAction.Slot1:
                    return "Options:Controls:Slot".T() + " 1";
                case InputAction.Slot2:
                    return "Options:Controls:Slot".T() + " 2";
                case InputAction.Slot3:
                    return "Options:Controls:Slot".T() + " 3";
                case InputAction.Slot4:
                    return "Options:Controls:Slot".T() + " 4";
                case InputAction.Slot5:
                    return "Options:Controls:Slot".T() + " 5";
                case InputAction.Slot6:
                    return "Options:Controls:Slot".T() + " 6";
                case InputAction.Slot7:
                    return "Options:Controls:Slot".T() + " 7";
                case InputAction.Slot8:
                    return "Options:Controls:Slot".T() + " 8";
                case InputAction.Slot9:
                    return "Options:Controls:Slot".T() + " 9";
                case InputAction.Slot10:
                    return "Options:Controls:Slot".T() + " 10";

                default:
                    // An action with no case here still gets a label: the error is logged and the
                    // raw enum name is shown.
                    Debug.LogError("Unknown input action: " + action);
                    return action.ToString();
            }
        }
    }

    public string SelectedName
    {
        // The display text comes from the key code's Hint, not from its enum name.
        get { return Selected.Hint; }
    }

    public VirtualKeyCode Selected
    {
        get
        {
            return selected;
        }
        set
        {
            // Reassigning the same key returns early, so UpdateValue runs only when the binding
            // really changes, including changes arriving through the manager's events.
            if (selected == value)
                return;
            selected = value;
            UpdateValue();
        }
    }

    public KeyOption(InputAction action, MappingController controller)
    {
        m_MappingController = controller;
        
        this.action = action;
        // Load runs before the subscriptions, so the first value is read directly rather than
        // through an event.
        Load();

        m_MappingController.KeyBindManager.KeyBindingsUpdated += Load;
        m_MappingController.KeyBindManager.SingleKeyBindingUpdated += OnSingleKeyBindUpdated;
    }

    public override void Apply()
    {
        // Only the keyboard binding is written; gamepad bindings of the same action are not
        // touched here.
        m_MappingController.KeyBindManager.SetKeyCode(action, Selected, InputDeviceType.Keyboard, GamePadType.None);
    }

    public override void Decrease() { }

    public override void Increase() { }

    public override void Load()
    {
        // For InputAction.None nothing is read, and Selected keeps its default key code.
        if (action != InputAction.None)
            Selected = m_MappingController.KeyBindManager.GetKeyCode(action, InputDeviceType.Keyboard, GamePadType.None);
    }

    public void OnSingleKeyBindUpdated(InputAction action)
    {
        // The manager raises this event for any action, so each option reacts only to its own.
        if (action == this.action)
        {
            Selected = m_MappingController.KeyBindManager.GetKeyCode(action, InputDeviceType.Keyboard, GamePadType.None);
        }
    }

    protected override void DoDispose()
    {
        m_MappingController.KeyBindManager.KeyBindingsUpdated -= Load;
        m_MappingController.KeyBindManager.SingleKeyBindingUpdated -= OnSingleKeyBindUpdated;
    }
}
