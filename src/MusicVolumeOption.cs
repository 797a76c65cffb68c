/// <summary>
/// Music volume percentage saved under the "Music" key; Apply saves it when changed, then always
/// sets BackgroundMusic.Volume to it.
/// </summary>
public class MusicVolumeOption : PercentOption
{
    public const string prefsKey = "Music";
    public MusicVolumeOption() : base("Music")
    {
    }

    public override string Name => "Options:Audio:MusicVolume".T();

    public override float GetNativeValue()
    {
        return BackgroundMusic.Volume;
    }

    public override void Apply()
    {
        base.Apply();
        BackgroundMusic.Volume = Selected;
    }
}
