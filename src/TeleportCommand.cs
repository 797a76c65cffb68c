/*
 * Command "teleport" that moves the local player by whole tiles. param[1] and param[2] are
 * multiplied by TileTemplate.size along x and z, and the player is raised 20 units. The new tile
 * code is then sent and the player is set standing.
 */
using UnityEngine;

class TeleportCommand : ConsoleCommand
{
    public TeleportCommand(IConsole console) : base(console) {}

    public override string Description
    {
        get { return "teleport <di> <dj> - move the player to <di> <dj> tiles from current position"; }
    }

    public override void Perform(string[] param)
    {
        var pl = console.LocalPlayer;
        int di = int.Parse(param[1]);
        int dj = int.Parse(param[2]);

        pl.transform.position += new Vector3(di * TileTemplate.size, 20f, dj * TileTemplate.size);
        pl.Identity.UpChangeTileCode(TileTemplate.GetIndex(pl.transform.position).ToCode());
        pl.Control.TrySetStanding();
    }
}
