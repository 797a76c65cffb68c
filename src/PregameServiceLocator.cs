/*
 * Holds the services needed before a game starts. The main constructor rejects each null argument
 * with ArgumentNullException. The copy constructor re-runs those checks on an existing locator's
 * values, which is how GameServiceLocator builds its pregame part.
 */
using System;
using NetObjects;
using UnityEngine.Networking.Match;

public class PregameServiceLocator
{

    public readonly WorldData WorldData;
    public readonly NetObjectCreator ObjectCreator;
    public readonly NetworkMatch MatchMaker;
    public readonly DebugSettings DebugSettings;
    public readonly Transport.INetStats NetStats;

    public PregameServiceLocator(WorldData worldData, 
                                 NetObjectCreator objectCreator, 
                                 NetworkMatch matchMaker, 
                                 DebugSettings gizmoSettings)
    {
        if (worldData == null)
        {
            throw new ArgumentNullException("worldData");
        }
        
        WorldData = worldData;
        
        if (objectCreator == null)
        {
            throw new ArgumentNullException("objectCreator");
        }

        ObjectCreator = objectCreator;
        
        if (matchMaker == null)
        {
            throw new ArgumentNullException("matchMaker");
        }

        MatchMaker = matchMaker;
        
        // Reported under the parameter name gizmoSettings, though it is stored as DebugSettings.
        if (gizmoSettings == null)
        {
            throw new ArgumentNullException("gizmoSettings");
        }
        DebugSettings = gizmoSettings;
    }

    /// <summary>
    /// Reads locator's fields directly, so a null locator throws NullReferenceException instead of
    /// ArgumentNullException.
    /// </summary>
    public PregameServiceLocator(PregameServiceLocator locator) : this(locator.WorldData, 
                                                                       locator.ObjectCreator, 
                                                                       locator.MatchMaker, 
                                                                       locator.DebugSettings) {}
}
