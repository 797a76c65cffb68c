/*
 * Command "tile" that moves the local player to the first tile whose id equals param[1].
 * TryFindCoordinates scans the world grid with x as the outer loop and y as the inner loop. The
 * player is placed a third of a tile into the match and 20 units up, then its tile code is updated
 * and it is set standing.
 */
using System;
using UnityEngine;

class TileCommand : ConsoleCommand
{
    public TileCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "tile <id> - move the player to tile <id>"; }
    }

    public override void Perform(string[] param)
    {
        var pl = console.LocalPlayer;
        var world = pl.Locator.ObjectCreator.World;
        var id = param[1];
        Index index;
        if (TryFindCoordinates(world, id, out index))
        {
            // For example, tile index (2, 5) gives x = 2.333 × size and z = 5.333 × size.
            pl.transform.position = new Vector3((index.x + 1f/3f) * TileTemplate.size, 20f, (index.y + 1f/3f) * TileTemplate.size);
            pl.Identity.UpChangeTileCode(TileTemplate.GetIndex(pl.transform.position).ToCode());
            pl.Control.TrySetStanding();
        }
        else
        {
            console.Print("Tile " + id + " not found");
        }
    }

    private bool TryFindCoordinates(World world, string id, out Index index)
    {
        for (int i = 0; i < world.WorldData.width; i++)
        {
            for (int j = 0; j < world.WorldData.height; j++)
            {
                index = new Index(i, j);
                if (world.GetTileId(index) == id)
                {
                    return true;
                }
            }
        }
        // When nothing matches, the out index is (0, 0) and the caller only prints a not-found
        // message.
        index = new Index(0, 0);
        return false;
    }
}
