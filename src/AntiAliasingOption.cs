/// <summary>
/// Presents anti-aliasing as a localized off/on choice saved under its own key. GetNativeValue
/// always reports index 0, and Apply runs only the base option's apply, changing no engine setting.
/// </summary>
public class AntiAliasingOption : MultichoiceOption
{
    public override string Name
    {
        get { return "Options:Video:AntiAliasing".T(); }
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
        get { return "AntiAliasing"; }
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
