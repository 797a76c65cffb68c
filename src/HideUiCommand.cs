/*
 * Shows or hides the player HUD. It finds the scene's PlayerUIRoot and the PauseMenu beneath it,
 * then activates or deactivates every child except input handling, the windows root, camera
 * movement and the pause menu. Those are kept running so that the game stays controllable while
 * the HUD is hidden.
 */
using BrandNewUI;
using UnityEngine;

internal class HideUiCommand : ConsoleCommand
{
    public override string Description => "ui <on/off> - hides/shows ui";

    public HideUiCommand(IConsole console)
        : base(console)
    {
    }

    public override void Perform(string[] param)
    {
        _ = console.Locator.DayNightControl.HubCounter;
        // Returns silently when either the UI root or the pause menu is missing. The true argument
        // lets GetComponentInChildren find a pause menu that is currently inactive.
        PlayerUIRoot playerUIRoot = Object.FindObjectOfType<PlayerUIRoot>();
        if (playerUIRoot == null)
        {
            return;
        }
        PlayerUIBehaviour pauseMenu = playerUIRoot.GetComponentInChildren<PauseMenu>(true);
        if (pauseMenu == null)
        {
            return;
        }
        // param[1] must be present; "ui" on its own throws an index error instead of reaching the
        // default message.
        switch (param[1])
        {
            case "off":
                playerUIRoot.ActivateChildExcept(false, playerUIRoot.PlayerInputController, playerUIRoot.WindowsRoot, playerUIRoot.CameraMovement, pauseMenu);
                break;
            case "on":
                playerUIRoot.ActivateChildExcept(true, playerUIRoot.PlayerInputController, playerUIRoot.WindowsRoot, playerUIRoot.CameraMovement, pauseMenu);
                break;
            default:
                console.Print("hideui: Incorrect command");
                break;
        }
    }
}
