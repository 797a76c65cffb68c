/*
 * Options tab for keyboard bindings: Init wraps each keyboard action from the KeyBindManager in a
 * KeyOption and spawns a line for it. While enabled, the tab follows the current input device,
 * showing either the keyboard list with its restore-defaults button or the gamepad panel, and
 * keeps that button interactable only while bindings differ from the defaults. Init must run
 * before the tab is first enabled, because OnEnable reads MappingController.
 */
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;

public class OptionsControlTab : OptionsTab
{
    [Header("Keyboard Controls")]
    [SerializeField]
    private KeyOptionLine m_KeyOptionLinePrefab;

    [SerializeField]
    private Transform m_KeyboardControlsList;

    [SerializeField]
    private GameObject m_KeyboardRoot;

    [SerializeField]
    private CustomSelectable m_RestoreDefaultButton;

    [SerializeField]
    [Header("Gamepad Controls")]
    private GameObject m_GamepadRoot;

    /// <summary>
    /// Lists filled together in Init, one option and one line per keyboard action.
    /// </summary>
    List<KeyOption> m_Options = new List<KeyOption>();
    List<KeyOptionLine> m_OptionLines = new List<KeyOptionLine>();

    public override string Name
    {
        get { return "Options:Head:Controls".T(); }
    }

    public override TabType TabType
    {
        get { return OptionsWindow.ControlTab; }
    }

    public override IEnumerable<Option> AllOptions
    {
        get { return m_Options; }
    }

    public IEnumerable<KeyOptionLine> AllOptionLines
    {
        get { return m_OptionLines; }
    }

    public override void Init(MappingController controller)
    {
        MappingController = controller;

        foreach (var action in MappingController.KeyBindManager.GetKeyboardActions())
        {
            var option = new KeyOption(action, MappingController);
            // Each binding change re-evaluates whether the restore-defaults button can be pressed.
            option.OnValueChange += OnOptionValueChange;
            m_Options.Add(option);
            var line = Instantiate<KeyOptionLine>(m_KeyOptionLinePrefab, m_KeyboardControlsList);
            line.Init(option);
            m_OptionLines.Add(line);
        }
    }

    private void OnDestroy()
    {
        foreach (var option in m_Options)
        {
            // Each option is disposed and detached when the tab object is destroyed.
            option.Dispose();
            option.OnValueChange -= OnOptionValueChange;
        }
    }

    private void OnEnable()
    {
        MappingController.CurrentInputDeviceChanged += OnCurrentInputDeviceChanged;
        m_RestoreDefaultButton.Submited += OnRestoreDefaultSubmited;
        // Both handlers run once on enable so the visible panel and the button state reflect the
        // current device and bindings without waiting for an event.
        OnCurrentInputDeviceChanged();
        OnOptionValueChange();

        m_RestoreDefaultButton.gameObject.SetActive(true);
    }

    private void OnDisable()
    {
        MappingController.CurrentInputDeviceChanged -= OnCurrentInputDeviceChanged;
        m_RestoreDefaultButton.Submited -= OnRestoreDefaultSubmited;
        // Disabling hides the gamepad panel and the restore button so neither stays visible
        // outside this tab.
        m_GamepadRoot.SetActive(false);

        m_RestoreDefaultButton.gameObject.SetActive(false);
    }

    private void OnOptionValueChange()
    {
        // Only keyboard bindings are compared with their defaults.
        m_RestoreDefaultButton.Interactable = !MappingController.KeyBindManager.ControlsIsDefault(InputDeviceType.Keyboard, GamePadType.None);
    }

    private void OnCurrentInputDeviceChanged()
    {
        // Any key capture in progress is cancelled on a device switch.
        foreach (var line in m_OptionLines)
        {
            line.CancelDetecting();
        }

        switch (MappingController.CurrentInputDevice)
        {
            case InputDeviceType.Keyboard:
                m_KeyboardRoot.SetActive(true);
                m_GamepadRoot.SetActive(false);
                m_RestoreDefaultButton.gameObject.SetActive(true);
                break;
            case InputDeviceType.GamePad:
                m_KeyboardRoot.SetActive(false);
                m_GamepadRoot.SetActive(true);
                m_RestoreDefaultButton.gameObject.SetActive(false);
                break;
        }
        // This final assignment decides the button's visibility for every device type, including
        // any not handled by the switch.
        m_RestoreDefaultButton.gameObject.SetActive(MappingController.CurrentInputDevice == InputDeviceType.Keyboard);
    }

    private void OnRestoreDefaultSubmited(CustomSelectable a)
    {
        MappingController.KeyBindManager.ResetToDefault(InputDeviceType.Keyboard, GamePadType.None);
        // Disabled right after the reset since the bindings now match the defaults.
        m_RestoreDefaultButton.Interactable = false;
    }
}
