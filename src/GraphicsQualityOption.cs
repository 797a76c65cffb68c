/*
 * Ties a three-level choice to Unity's quality levels, using the selected index directly as the
 * quality level index, so Names must follow the project's quality level order.
 */
using UnityEngine;

public class GraphicsQualityOption : MultichoiceOption
{
    protected override string[] Names
    {
        get
        {
            return new[]
            {
                "Options:Level:Low",
                "Options:Level:Medium",
                "Options:Level:High",
            };
        }
    }

    protected override bool Localize
    {
        get { return true; }
    }

    protected override string SaveKey
    {
        get { return "GraphicsQuality"; }
    }

    public override string Name
    {
        get { return "Options:Video:GraphicQuality".T(); }
    }

    public override void Apply()
    {
        base.Apply();
        // Switching quality level also applies that level's own vSync count, so the current count
        // is saved here and restored right after.
        int vSync = QualitySettings.vSyncCount;
        QualitySettings.SetQualityLevel(SelectedIndex);
        QualitySettings.vSyncCount = vSync;
    }

    public override int GetNativeValue()
    {
        return QualitySettings.GetQualityLevel();
    }
}
