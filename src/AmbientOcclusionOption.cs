/// <summary>
/// Presents ambient occlusion as a localized off/on choice saved under its own key. GetNativeValue
/// always reports index 0, and Apply does nothing beyond the base option's apply.
/// </summary>
public class AmbientOcclusionOption : MultichoiceOption
{
    public override string Name
    {
        get { return "Options:Video:AmbientOcclusion".T(); }
    }

    protected override string[] Names
    {
        get
        {
            return new[]
            {
                "Simple:Off",
                "Simple:On",
            };
        }
    }

    protected override bool Localize
    {
        get { return true; }
    }

    protected override string SaveKey
    {
        get { return "AmbientOcclusion"; }
    }

    public override int GetNativeValue()
    {
        return 0;
    }

    public override void Apply()
    {
        base.Apply();
    }
}
