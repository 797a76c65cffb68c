/*
 * Pause menu. Its buttons are MenuLine instances wired in Start and unwired in OnDestroy. The quit
 * and skip-tutorial submenus and the options window exclude one another: opening any one closes
 * the others first. Each submenu's state is a bool toggled by its Switch method, and the matching
 * Close method calls Switch only when the bool is set, so closing twice is harmless. Continue and
 * confirmed quit are passed outward through events, and EnableUI swaps the buttons for a saving
 * message.
 */
using BrandNewUI;
using UnityEngine;

public class PauseUI : BrandNewUI.PlayerUIBehaviour
{
    [SerializeField] private MenuLine m_ContinueButton;
    [SerializeField] private MenuLine m_OptionsButton;
    [SerializeField] private MenuLine m_SkipTutorialButton;
    [SerializeField] private MenuLine m_SkipTutorialYesButton;
    [SerializeField] private MenuLine m_SkipTutorialNoButton;
    [SerializeField] private MenuLine m_QuitButton;
    [SerializeField] private MenuLine m_QuitYesButton;
    [SerializeField] private MenuLine m_QuitNoButton;
    [SerializeField] private GameObject m_SavingMessage;

    [SerializeField] private OptionsWindowHolder optionsWindowHolder;

    public float lineActiveX;
    public float line2Offset;

    /// <summary>
    /// Each access casts the holder to OptionsWindow.
    /// </summary>
    private OptionsWindow OptionsWindow
    {
        get { return (OptionsWindow)optionsWindowHolder; }
    }

    /// <summary>
    /// Both events start with an empty handler, so they can be raised without null checks.
    /// </summary>
    public event System.Action PressedContinue = () => { };
    public event System.Action PressedSaveAndQuit = () => { };


    private bool m_QuitMenuOpen;
    private bool m_SkipTutorialMenuOpen;

    void Start()
    {
        m_ContinueButton.Clicked += Continue;
        m_OptionsButton.Clicked += SwitchOptionsWindow;
        m_SkipTutorialButton.Clicked += SwitchSkipTutorialMenu;
        m_SkipTutorialYesButton.Clicked += SkipTutorial;
        m_SkipTutorialNoButton.Clicked += CloseSkipTutorialMenu;
        m_QuitButton.Clicked += SwitchQuitMenu;
        m_QuitYesButton.Clicked += SaveAndQuit;
        m_QuitNoButton.Clicked += CloseQuitMenu;

        // The options MenuLine slides open or closed to follow the window's own Opened and Closed
        // events.
        OptionsWindow.Opened += m_OptionsButton.Open;
        OptionsWindow.Closed += m_OptionsButton.Close;

        // The yes/no confirmation buttons start hidden and are shown only while their submenu is
        // open.
        m_SkipTutorialYesButton.gameObject.SetActive(false);
        m_SkipTutorialNoButton.gameObject.SetActive(false);
        m_QuitYesButton.gameObject.SetActive(false);
        m_QuitNoButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the menu each time it is shown: buttons visible, both submenus and the options window
    /// closed.
    /// </summary>
    void OnEnable()
    {
        EnableUI(true);
        CloseQuitMenu();
        CloseSkipTutorialMenu();
        CloseOptions();
    }

    void OnDestroy()
    {
        m_ContinueButton.Clicked -= Continue;
        m_OptionsButton.Clicked -= SwitchOptionsWindow;
        m_SkipTutorialButton.Clicked -= SwitchSkipTutorialMenu;
        m_SkipTutorialYesButton.Clicked -= SkipTutorial;
        m_SkipTutorialNoButton.Clicked -= CloseSkipTutorialMenu;
        m_QuitButton.Clicked -= SwitchQuitMenu;
        m_QuitYesButton.Clicked -= SaveAndQuit;
        m_QuitNoButton.Clicked -= CloseQuitMenu;

        OptionsWindow.Opened -= m_OptionsButton.Open;
        OptionsWindow.Closed -= m_OptionsButton.Close;
    }

    public bool HasOpenWindows()
    {
        return OptionsWindow.IsOpen || m_QuitMenuOpen || m_SkipTutorialMenuOpen;
    }

    /// <summary>
    /// Closes only the options window when it is open; the submenus are closed only if it is not.
    /// </summary>
    public void Back()
    {
        if (OptionsWindow.IsOpen)
        {
            OptionsWindow.Close();
        }
        else
        {
            CloseQuitMenu();
            CloseSkipTutorialMenu();
        }
    }

    void Continue()
    {
        PressedContinue();
    }

    void SwitchOptionsWindow()
    {
        if (OptionsWindow.IsOpen)
        {
            OptionsWindow.Close();
        }
        else
        {
            CloseQuitMenu();
            CloseSkipTutorialMenu();

            OptionsWindow.Open();
        }
    }

    void CloseOptions()
    {
        if (OptionsWindow.IsOpen)
        {
            SwitchOptionsWindow();
        }
    }

    void SwitchQuitMenu()
    {
        // The flag is flipped first, because the calls below depend on the new state.
        // CloseSkipTutorialMenu and CloseQuitMenu do not toggle this menu back.
        m_QuitMenuOpen = !m_QuitMenuOpen;
        if (m_QuitMenuOpen)
        {
            CloseSkipTutorialMenu();
            OptionsWindow.Close();
            m_QuitButton.Open();
        }
        else
        {
            m_QuitButton.Close();
        }
        m_QuitYesButton.gameObject.SetActive(m_QuitMenuOpen);
        m_QuitNoButton.gameObject.SetActive(m_QuitMenuOpen);

        Debug.LogWarningFormat("Quit menu is {0}", m_QuitMenuOpen ? "opened" : "closed");
    }

    void CloseQuitMenu()
    {
        if (m_QuitMenuOpen)
        {
            SwitchQuitMenu();
        }
    }

    /// <summary>
    /// The menu is closed before raising the event, so it is not left open if the pause UI is shown
    /// again.
    /// </summary>
    void SaveAndQuit()
    {
        CloseQuitMenu();
        PressedSaveAndQuit();
    }

    void SwitchSkipTutorialMenu()
    {
        m_SkipTutorialMenuOpen = !m_SkipTutorialMenuOpen;
        if (m_SkipTutorialMenuOpen)
        {
            CloseQuitMenu();
            OptionsWindow.Close();
            m_SkipTutorialButton.Open();
        }
        else
        {
            m_SkipTutorialButton.Close();
        }
        m_SkipTutorialYesButton.gameObject.SetActive(m_SkipTutorialMenuOpen);
        m_SkipTutorialNoButton.gameObject.SetActive(m_SkipTutorialMenuOpen);

        Debug.LogWarningFormat("Skip tutorial menu is {0}", m_SkipTutorialMenuOpen ? "opened" : "closed");
    }

    void CloseSkipTutorialMenu()
    {
        if (m_SkipTutorialMenuOpen)
        {
            SwitchSkipTutorialMenu();
        }
    }

    /// <summary>
    /// The skip call receives whether the pack-up step is still incomplete. The skip button is then
    /// hidden, and the menu resumes through the same path as Continue.
    /// </summary>
    void SkipTutorial()
    {
        MainAnalytic.TutorialSkippedFromMenu(Player);
        TutorialHintSystem.Instance.SkipTutorial(!Player.Tutorial.PackupBuildingsStep.IsComplete);
        CloseSkipTutorialMenu();
        m_SkipTutorialButton.gameObject.SetActive(false);
        Continue();
    }

    public void HideUIShowSaving()
    {
        EnableUI(false);
    }

    public void ShowUIHideSaving()
    {
        EnableUI(true);
    }

    /// <summary>
    /// The skip-tutorial button is shown only when enabling and the tutorial's last step is
    /// incomplete. The saving message is always the opposite of value.
    /// </summary>
    void EnableUI(bool value)
    {
        m_ContinueButton.gameObject.SetActive(value);
        m_OptionsButton.gameObject.SetActive(value);
        bool isTutorialComplete = TutorialHintSystem.Instance.LastStep.IsComplete;
        m_SkipTutorialButton.gameObject.SetActive(value && !isTutorialComplete);
        m_QuitButton.gameObject.SetActive(value);
        m_SavingMessage.gameObject.SetActive(!value);
    }

    protected override void OnInit()
    {
    }

    protected override void OnUninit()
    {
    }

    protected override void OnUpdate()
    {
    }
}
