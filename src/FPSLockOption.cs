/*
 * Maps a five-entry frame-rate choice onto Unity's Application.targetFrameRate in both directions.
 * GetNativeValue reads the current target, and Apply writes the chosen one after the base apply.
 */
using UnityEngine;

public class FPSLockOption : MultichoiceOption
{
    public override string Name
    {
        get { return "Options:Video:FPSLock".T(); }
    }

    protected override string[] Names
    {
        get
        {
            return new[]
            {
                "[notloc]30",
                "[notloc]60",
                "[notloc]120",
                "[notloc]240",
                "[notloc]Unlimited",
            };
        }
    }

    protected override bool Localize
    {
        get { return true; }
    }

    protected override string SaveKey
    {
        get { return "FPSLock"; }
    }

    /// <summary>
    /// Index 4 means any other rate, including the unlimited default; Names labels it as unlimited.
    /// </summary>
    public override int GetNativeValue()
    {
        switch(Application.targetFrameRate)
        {
            case 30:
                return 0;
            case 60:
                return 1;
            case 120:
                return 2;
            case 240:
                return 3;
            default:
                return 4;
        }
    }

    public override void Apply()
    {
        base.Apply();
        // Indices 0 to 3 set 30, 60, 120 and 240. For example, index 2 sets a target of 120, which
        // GetNativeValue later reads back as 2.
        switch(SelectedIndex)
        {
            case 0:
                Application.targetFrameRate = 30;
                break;
            case 1:
                Application.targetFrameRate = 60;
                break;
            case 2:
                Application.targetFrameRate = 120;
                break;
            case 3:
                Application.targetFrameRate = 240;
                break;
            case 4:
                // Writing 0 round-trips: GetNativeValue has no case for 0, so its default branch
                // returns index 4 again.
                Application.targetFrameRate = 0;
                break;
            default:
                // An index outside 0 to 4 only logs, and the previous frame-rate target stays in
                // place.
                Debug.LogError("Unknown FPSLock option: " + SelectedIndex);
                break;
        }
    }
}
