/*
 * Off/On vertical sync choice saved under "vSync".
 */
using UnityEngine;

public class VSyncOption : MultichoiceOption
{
    protected override string[] Names => new[]
    {
        "Simple:Off",
        "Simple:On"
    };

    protected override bool Localize => true;
    protected override string SaveKey => "vSync";

    public override string Name => "Options:Video:VerticalSync".T();

    public override void Apply()
    {
        base.Apply();
        // The index is used directly as vSyncCount: Off is 0, On is 1.
        QualitySettings.vSyncCount = SelectedIndex;
    }

    public override int GetNativeValue()
    {
        // A native count above 1 wraps through SelectedIndex's modulo, so 2 becomes index 0.
        return QualitySettings.vSyncCount;
    }
}
