/*
 * Options window that gathers the options of its video, game and control tabs, enables the Apply
 * button whenever any of them changes, and either applies all or reloads all from saved values.
 * Closing reloads, so unapplied edits are dropped. A counter of active key captures keeps Escape
 * from closing the window while a binding is being detected.
 */
using System.Collections;
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;

public class OptionsWindow : MainMenuWindow
{
    public static readonly TabType VideoTab = new TabType("Video");
    public static readonly TabType GameTab = new TabType("Game");
    public static readonly TabType ControlTab = new TabType("Control");

    [SerializeField] private Button applyButton;
    
    [SerializeField] private TabSwitcher tabSwitcher;
    [SerializeField] private TabHeader tabHeader;
    
    [SerializeField] private OptionsTab videoTab;
    [SerializeField] private OptionsTab gameTab;
    [SerializeField] private OptionsControlTab controlTab;
    
    /// <summary>
    /// A fresh list on every read; the control tab's part holds only the options its Init has
    /// created.
    /// </summary>
    IEnumerable<Option> AllOptions
    {
        get
        {
            var list = new List<Option>();
            list.AddRange(videoTab.AllOptions);
            list.AddRange(gameTab.AllOptions);
            list.AddRange(controlTab.AllOptions);
            return list;
        }
    }

    [SerializeField]
    private GameObject controlButtons;

    protected override void Init()
    {
        foreach (var option in AllOptions)
        {
            option.OnValueChange += Option_OnValueChange;
        }

        tabSwitcher.Init(new List<ITabController>() { videoTab, gameTab, controlTab });
        tabHeader.Init(tabSwitcher);
        tabSwitcher.TabChanged += TabSwitcher_TabChanged;
        applyButton.interactable = false;
    }

    private void KeyLine_OnDetectEnd()
    {
        StartCoroutine(DetectEndCoroutine());
    }

    IEnumerator DetectEndCoroutine()
    {
        // The decrement waits until the frame ends, so an Escape handled later in the same frame
        // still sees the counter above zero and does not close the window.
        yield return new WaitForEndOfFrame();

        keyLineDetectors--;
    }

    private void KeyLine_OnDetectStart()
    {
        keyLineDetectors++;
    }

    int keyLineDetectors = 0;

    public void PressEscape()
    {
        if (keyLineDetectors == 0)
            Close();
    }

    private void OnDestroy()
    {
        foreach (var option in AllOptions)
        {
            option.OnValueChange -= Option_OnValueChange;
        }

        tabSwitcher.TabChanged -= TabSwitcher_TabChanged;
    }

    void TabSwitcher_TabChanged(TabChangedArgs obj)
    {
        // The shared control buttons are hidden while the control tab is shown.
        controlButtons.SetActive(obj.CurrentTab.TabType != ControlTab);
    }

    private void Option_OnValueChange()
    {
        applyButton.interactable = true;
    }

    public void ResetAllOptions()
    {
        foreach (var option in AllOptions)
            option.Load();

        // Disabled after the loop because Load can change values and raise OnValueChange, which
        // would re-enable the button.
        applyButton.interactable = false;
    }

    public void ApplyAllOptions()
    {
        foreach (var option in AllOptions)
            option.Apply();

        applyButton.interactable = false;
    }

    public override void Close()
    {
        ResetAllOptions();
        base.Close();
    }
}
