/*
 * Extends a game locator with the local player and the mapping controller. Only the player is
 * null-checked, so mappingController may be null.
 */
using System;
using BrandNewUI;

public class LocalPlayerServiceLocator : GameServiceLocator
{
    public readonly Player LocalPlayer;
    public readonly MappingController MappingController;

    public LocalPlayerServiceLocator(GameServiceLocator locator, Player localPLayer, MappingController mappingController)
        : base (locator)
    {
        if (localPLayer == null)
        {
            throw new ArgumentNullException("localPLayer");
        }
        LocalPlayer = localPLayer;
        MappingController = mappingController;
    }
}
