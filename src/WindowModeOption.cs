/*
 * Windowed or fullscreen choice saved under "WindowMode" and applied through Screen.fullScreen.
 */
using UnityEngine;

public class WindowModeOption : MultichoiceOption
{
    protected override string[] Names => new[]
    {
        "Options:Video:Windowed",
        "Options:Video:Fullscreen",
    };

    protected override bool Localize => true;
    protected override string SaveKey => "WindowMode";
    public override string Name => "Options:Video:WindowMode".T();

    public override void Load()
    {
        // With nothing saved this defaults to 1, fullscreen, without consulting GetNativeValue.
        SelectedIndex = PlayerPrefs.GetInt(SaveKey, 1);
        lastSavedIndex = SelectedIndex;
    }

    public override void Apply()
    {
        base.Apply();
        // Only index 1 means fullscreen; index 0 switches to windowed.
        Screen.fullScreen = SelectedIndex == 1;
    }

    public override int GetNativeValue()
    {
        return Screen.fullScreen ? 1 : 0;
    }
}
