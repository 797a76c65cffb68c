/*
 * Maps game modes to text labels and holds player profile settings in a singleton, some static and
 * some per instance.
 */
using UnityEngine;

public static class GameModeExtensions
{
    public static string ToString(this GameMode mode)
    {
        switch (mode)
        {
            case GameMode.Norm:
                return "survival";
            case GameMode.EZ:
                return "exploration";

            // Unmapped modes log an error and fall back to "unknown".
            default:
                Debug.LogError("Unknown GameMode: " + mode);
                return "unknown";
        }
    }
}

public class Profile : Singleton<Profile>
{
    private const string backpackId = "BackpackID";
    private const string playerName = "PlayerName";
    public static string player = "Player";
    public bool loaded = false;
    public static string netNick = "WildPlayer";
    /// <summary>
    /// Static, so the chosen mode is shared no matter which Profile instance is used.
    /// </summary>
    public static GameMode currentMode = GameMode.Norm;
    public static bool modePicked = false; 
 
    /// <summary>
    /// Backing field for BackpackID, starting as "Standart".
    /// </summary>
    private	string backpack = "Standart";
    public bool correctQuit = false;

    public Profile()
    {
    }

    public string BackpackID
    {
        get { return backpack; }
        set { backpack = value; }
    }   
}
