/*
 * Drives a debug jump to one of the game's endings. Perform takes an argument from 1 to 4 and
 * switches on that many teleport parts of the final laboratory, in the order crystal, electronics,
 * generators. It then chooses a spawn point from the laboratory's EndingID and starts a coroutine
 * on a lazily created JobMaker. The coroutine sends each connected player, in timed steps, the
 * teleporter effect, a black screen, a forced resurrection and move, and finally the final
 * teleport window.
 */
using System.Collections;
using UnityEngine;
using NewNetMsg;

public class EndingCommand : ConsoleCommand
{
	/// <summary>
	/// Created on first use by the Jober property and reused for later calls, so repeated "ending"
	/// commands run on the same owner object.
	/// </summary>
	private JobMaker m_Jober;

	/// <summary>
	/// One cached one-second wait object, yielded several times by the coroutine to avoid
	/// allocating a new one for each pause.
	/// </summary>
	private readonly WaitForSeconds m_OneSecAwaiter = new WaitForSeconds(1f);

	public override string Description => "ending <1/2/3/4> - starts ending";

	private JobMaker Jober => m_Jober ?? (m_Jober = JobMaker.CreateJobMakerWithOwner("EndingCommand"));

	public EndingCommand(IConsole console)
		: base(console)
	{
	}

	public override void Perform(string[] param)
	{
		if (param.Length < 2)
		{
			console.Print("Not enough parameters");
			return;
		}
		FinalLaboratorySystem lab = console.Locator.ObjectCreator.FinalLaboratorySystem;
		World world = console.Locator.World;
		// Any value other than 1 to 4 leaves the teleport parts as they were but still continues
		// to the teleport below.
		switch (param[1])
		{
		case "1":
			lab.SetTeleportPartActive(TeleportPart.Crystal, isActive: false);
			lab.SetTeleportPartActive(TeleportPart.Electronics, isActive: false);
			lab.SetTeleportPartActive(TeleportPart.Generators, isActive: false);
			break;
		case "2":
			lab.SetTeleportPartActive(TeleportPart.Crystal, isActive: true);
			lab.SetTeleportPartActive(TeleportPart.Electronics, isActive: false);
			lab.SetTeleportPartActive(TeleportPart.Generators, isActive: false);
			break;
		case "3":
			lab.SetTeleportPartActive(TeleportPart.Crystal, isActive: true);
			lab.SetTeleportPartActive(TeleportPart.Electronics, isActive: true);
			lab.SetTeleportPartActive(TeleportPart.Generators, isActive: false);
			break;
		case "4":
			lab.SetTeleportPartActive(TeleportPart.Crystal, isActive: true);
			lab.SetTeleportPartActive(TeleportPart.Electronics, isActive: true);
			lab.SetTeleportPartActive(TeleportPart.Generators, isActive: true);
			break;
		}
		Vector3 pos = Vector3.zero;
		// The target tile comes from lab.EndingID, not directly from the argument. For an EndingID
		// outside 1 to 4, pos stays at the world origin.
		switch (lab.EndingID)
		{
		case 1:
			pos = TileTemplate.GetPosition(world.GetIndexByTileId("Ending-1"));
			break;
		case 2:
			pos = TileTemplate.GetPosition(world.GetIndexByTileId("Ending-2"));
			// For ending 2 the spawn is shifted from the tile's position by +2 on x, +10 on y and
			// -15 on z; for example, a tile at (100, 0, 200) gives (102, 10, 185).
			pos.x += 2f;
			pos.y += 10f;
			pos.z -= 15f;
			break;
		case 3:
			pos = TileTemplate.GetPosition(world.GetIndexByTileId("Ending-3"));
			pos.y += 12f;
			pos.z += 10f;
			break;
		case 4:
			pos = TileTemplate.GetPosition(world.GetIndexByTileId("Ending-4"));
			break;
		}
		Jober.StartCoroutine(TeleportingToEnding(pos));
	}

	/// <summary>
	/// Each step iterates DirectorReplica.PlayerInfos again, so a player who joins or leaves during
	/// the waits is included or skipped from that step onward. The whole sequence takes about five
	/// seconds.
	/// </summary>
	private IEnumerator TeleportingToEnding(Vector3 pos)
	{
		FinalLaboratorySystem lab = console.Locator.ObjectCreator.FinalLaboratorySystem;
		foreach (PlayerInfo playerInfo in console.Locator.ObjectCreator.DirectorReplica.PlayerInfos)
		{
			lab.SendCommand(new PlayTeleporterFXCmd
			{
				Receiver = (uint)playerInfo.PlayerUID
			});
		}
		// Three separate one-second yields give the teleporter effect about three seconds before
		// the screen goes black.
		yield return m_OneSecAwaiter;
		yield return m_OneSecAwaiter;
		yield return m_OneSecAwaiter;
		foreach (PlayerInfo playerInfo in console.Locator.ObjectCreator.DirectorReplica.PlayerInfos)
		{
			lab.SendCommand(new Transport.OpenWindowCmd
			{
				WindowType = BrandNewUI.WindowType.BlackScreen,
				Receiver = (uint)playerInfo.PlayerUID
			});
		}
		yield return m_OneSecAwaiter;
		foreach (PlayerInfo playerInfo in console.Locator.ObjectCreator.DirectorReplica.PlayerInfos)
		{
			// Resurrection with Force and no resurrector, followed by a switch to normal state, is
			// sent before the move so that dead players are also placed at the ending.
			lab.SendCommand(new Transport.ResurrectCmd
			{
				Receiver = (uint)playerInfo.PlayerUID,
				ResurrectorUID = KeyValueStorage.UID.Invalid,
				IsAfterRevive = true,
				Force = true
			});
			lab.SendCommand(new Transport.NormalStateCmd
			{
				Receiver = (uint)playerInfo.PlayerUID
			});
			// The integer overload of Random.Range excludes the upper bound, so each player is
			// offset by whole metres from -2 to 1 on x and z, which spreads players out around
			// pos.
			lab.SendCommand(new SetTransformCmd
			{
				Position = pos + new Vector3(Random.Range(-2, 2), 0f, Random.Range(-2, 2)),
				Rotation = Quaternion.identity,
				Receiver = (uint)playerInfo.PlayerUID
			});
		}
		yield return m_OneSecAwaiter;
		foreach (PlayerInfo playerInfo in console.Locator.ObjectCreator.DirectorReplica.PlayerInfos)
		{
			lab.SendCommand(new CloseWindowCmd
			{
				WindowType = BrandNewUI.WindowType.BlackScreen,
				Receiver = (uint)playerInfo.PlayerUID
			});
			// The black screen is closed and the final teleport window is opened in the same step,
			// so the window appears as the black screen is removed.
			lab.SendCommand(new Transport.OpenWindowCmd
			{
				Receiver = (uint)playerInfo.PlayerUID,
				WindowType = BrandNewUI.WindowType.FinalTeleportWindow
			});
		}
	}
}
