/*
 * Resolution choice built from the display's supported resolutions, with one entry per width and
 * height. Load defaults to the largest area when nothing is saved and logs the list; Apply sets
 * the chosen size while keeping the current fullscreen state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScreenResolutionOption : MultichoiceOption
{
    /// <summary>
    /// Grouping by the width-by-height text keeps only the first of entries that differ just in
    /// refresh rate, so names and indices line up one to one.
    /// </summary>
    readonly List<Resolution> resolutions = new List<Resolution>(
        Screen.resolutions
            .GroupBy(r => $"{r.width}x{r.height}").Select(group => group.First()));

    protected override string[] Names =>
        resolutions.Select(r => $"{r.width}x{r.height}").ToArray();

    protected override bool Localize => false;
    protected override string SaveKey => "ScreenResolution";
    public override string Name => "Options:Video:WindowResolution".T();
    int MaxResolutionIndex
    {
        get
        {
            // Example: 1280x720 and 1920x1080 give areas 921600 and 2073600, so the second one's
            // index is returned.
            var maxResolution = resolutions.OrderByDescending(r => r.height * r.width).FirstOrDefault();
            return resolutions.IndexOf(maxResolution);
        }
    }

    public override void Load()
    {
        int maxResIndex = MaxResolutionIndex;
        Debug.LogFormat($"Max resolution index is {maxResIndex}, resolution {resolutions[maxResIndex]}");

        SelectedIndex = PlayerPrefs.GetInt(SaveKey, maxResIndex);
        lastSavedIndex = SelectedIndex;
        string resStr = "Supported Resolutions";
        foreach (var r in resolutions)
        {
            resStr += $"\n{r.width}x{r.height}";
        }
        Debug.Log(resStr);
    }

    public override void Apply()
    {
        base.Apply();

        var r = resolutions[SelectedIndex];
        Screen.SetResolution(r.width, r.height, Screen.fullScreen);
    }

    public override int GetNativeValue()
    {
        var cur = Screen.currentResolution;
        return resolutions.FindIndex(r => r.width == cur.width && r.height == cur.height);
    }
}
