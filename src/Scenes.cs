/// <summary>
/// Fixed scene name strings for the main menu, world generation and credits; reading MainMenu also
/// writes its value into the private field.
/// </summary>
public static class Scenes
{
    private static string mainMenu;

    public static string MainMenu
    {
        get
        {
            mainMenu = "NewMainMenu";
            return mainMenu;
        }
    }

	public static string WorldGeneration
	{
		get
		{
			return "NewWorldGeneration";
		}
	}

    public static string Credits
    {
        get
        {
            return "Credits";
        }
    }
}
