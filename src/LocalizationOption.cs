/// <summary>
/// Lets the player pick the game language. The selected index is passed straight to
/// LocalizationSystem as its language index, so Names must keep the order of
/// LocalizationSystem.Languages. The option reloads on every language change, including one caused
/// by its own Apply.
/// </summary>
public class LocalizationOption : MultichoiceOption
{
    public LocalizationOption()
    {
        LocalizationSystem.GetInstance().LanguageChangedEvent += Load;
    }

    public override void Load()
    {
        // Reads the active language rather than a saved value, so changes made elsewhere show up
        // here.
        SelectedIndex = LocalizationSystem.GetInstance().langI;
    }

    protected override void DoDispose()
    {
        base.DoDispose();
        LocalizationSystem.GetInstance().LanguageChangedEvent -= Load;
    }

    public override string Name
    {
        get { return "Simple:Language".T(); }
    }

    protected override string[] Names
    {
        get
        {
            return new[]
            {
                "ENGLISH",
                "FRENCH", 
                "GERMAN", 
                "PORTUGUESE-BRAZIL", 
                "SIMPLIFIED CHINESE", 
                "KOREAN", 
                "RUSSIAN", 
                "JAPANESE", 
                "MEXICAN SPANISH", 
                "POLISH",
                "TURKISH"
            };
        }
    }

    protected override bool Localize
    {
        get { return false; }
    }

    protected override string SaveKey
    {
        get { return "Localization"; }
    }

    public override int GetNativeValue()
    {
        return LocalizationSystem.GetInstance().langI;
    }

    public override void Apply()
    {
        base.Apply();

        // ChangeLanguage returns early for the current language. Otherwise it raises
        // LanguageChangedEvent, which calls Load on this option again.
        LocalizationSystem.GetInstance().ChangeLanguage(SelectedIndex);
    }
}
