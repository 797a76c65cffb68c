/*
 * Holds the in-game services on top of the pregame ones from PregameServiceLocator. The public
 * constructor copies the pregame services through the base copy constructor. It then checks every
 * in-game argument in turn and throws ArgumentNullException with that parameter's name at the
 * first null. The protected constructor rebuilds a locator from an existing one, so a subclass can
 * add its own services without repeating the full argument list.
 */
using System;
using UnityEngine;

using Transport;

public class GameServiceLocator : PregameServiceLocator
{
    public readonly Transport.Client Client;
    
    public readonly DayNightControl DayNightControl;
    public readonly TransitSystem TransitSystem;
    public readonly ClientDirector ClientDirector;
    public readonly World World;
    public readonly QuestSystem QuestSystem;

    public readonly WeatherController WeatherController;
    public readonly ChatController ChatController;

    public readonly EffectStorage EffectStorage;
    public readonly SpoilageInfoStorage SpoilageInfoStorage;
    public readonly FinalLaboratorySystem FinalLaboratorySystem;

    /// <summary>
    /// The only field left writable, so it can be replaced after construction; the copy constructor
    /// sends its current value through the null check again.
    /// </summary>
    public KeyValueStorage.KVSGameInfo GameInfo;

    /// <summary>
    /// The base constructor runs before any check here and reads pregameLocator's fields, so a null
    /// pregameLocator fails there rather than with an ArgumentNullException.
    /// </summary>
    public GameServiceLocator(PregameServiceLocator pregameLocator,
                              Transport.Client client,
                              DayNightControl dayNightControl,
                              TransitSystem transitSystem,
                              World world,
                              QuestSystem questSystem,
                              WeatherController weatherController,
                              ChatController chatController,
                              EffectStorage effectStorage,
                              SpoilageInfoStorage spoilageInfoStorage,
                              FinalLaboratorySystem finalLaboratorySystem, 
                              KeyValueStorage.KVSGameInfo gameInfo,
                              ClientDirector clientDirector) : base (pregameLocator)
    {
        if (client == null)
        {
            throw new ArgumentNullException("client");
        }
        Client = client;

        if (dayNightControl == null)
        {
            throw new ArgumentNullException("dayNightControl");
        }
        DayNightControl = dayNightControl;

        if (transitSystem == null)
        {
            throw new ArgumentNullException("transitSystem");
        }
        TransitSystem = transitSystem;

        // Same check as the if blocks, written with a throw expression.
        this.World = world ?? throw new ArgumentNullException("world");

        this.QuestSystem = questSystem ?? throw new ArgumentNullException("questSystem");

        if (weatherController == null)
        {
            throw new ArgumentNullException("weatherController");
        }
        WeatherController = weatherController;

        if (chatController == null)
        {
            throw new ArgumentNullException("chatController");
        }
        ChatController = chatController;

        if (effectStorage == null)
        {
            throw new ArgumentNullException("effectStorage");
        }
        EffectStorage = effectStorage;

        if (spoilageInfoStorage == null)
        {
            throw new ArgumentNullException("spoilageInfoStorage");
        }
        SpoilageInfoStorage = spoilageInfoStorage;

        this.FinalLaboratorySystem = finalLaboratorySystem ?? throw new ArgumentNullException("finalLaboratorySystem");

        if (gameInfo == null)
        {
            throw new ArgumentNullException("gameInfo");
        }
        GameInfo = gameInfo;

        if (clientDirector == null)
        {
            throw new ArgumentNullException("clientDirector");
        }
        ClientDirector = clientDirector;
    }

    /// <summary>
    /// Passes the locator itself as the pregame argument, which works because it is a
    /// PregameServiceLocator, and re-runs every null check on its current values. A GameInfo set to
    /// null after construction makes this throw.
    /// </summary>
    protected GameServiceLocator(GameServiceLocator locator) : this(
        locator, 
        locator.Client, 
        locator.DayNightControl, 
        locator.TransitSystem, 
        locator.World, 
        locator.QuestSystem,
        locator.WeatherController,
        locator.ChatController,
        locator.EffectStorage,
        locator.SpoilageInfoStorage,
        locator.FinalLaboratorySystem,
        locator.GameInfo,
        locator.ClientDirector) {}
}
