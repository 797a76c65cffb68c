/// <summary>
/// Off/On outline setting saved under "Outline", shown through the localized name path and
/// defaulting to On when nothing is saved.
/// </summary>
public class OutlineOption : MultichoiceOption
{
    protected override string[] Names => new[]
    {
        "Simple:Off",
        "Simple:On"
    };

    protected override bool Localize => true;
    protected override string SaveKey => "Outline";

    public override string Name => "Options:Game:Outline".T();

    public override int GetNativeValue()
    {
        return 1;
    }
}
