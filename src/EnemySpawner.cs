/*
 * Networked two-state terminal that spawns enemies and clears them again. Entering either state
 * removes every enemy whose UID is in Data.Enemies. Entering Spawn then requests one enemy of
 * _enemyID at each spawn transform. Each creation callback sends an add-enemy command, and that
 * command's handler appends the new UID and marks the data dirty, so the list syncs and can be
 * cleared on the next state entry.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using KeyValueStorage;
using NetObjects;
using Transport;
using UnityEngine;

public class EnemySpawner : NewTerminal<EnemySpawnerData>
{
	[Header("Enemy Spawner Fields")]
	[UsedImplicitly, SerializeField]
	private string _enemyID;
	[SerializeField]
	private List<Transform> _spawnPositions;

	public override void OnInit(bool hasAuthority)
	{
		base.OnInit(hasAuthority);
		// The add-enemy handler is the only code shown here that appends to Data.Enemies.
		this.Identity.RegisterCommandHandler<EnemySpawnerAddEnemyCmd>(this.ReceiveAddEnemyCmd);
	}

	private void ReceiveAddEnemyCmd(EnemySpawnerAddEnemyCmd cmd)
	{
		this.Data.Enemies.Add(cmd.Enemy);
		this.SetDirty();
	}

	protected override Dictionary<string, INewTerminalState> StatesRegisterCreator
	{
		get
		{
			var rdyToSpawn = new RdyToSpawn(this);
			var spawn = new Spawn(this);
			return new Dictionary<string, INewTerminalState>
			{
				{ rdyToSpawn.Id, rdyToSpawn },
				{ spawn.Id, spawn },
			};
		}
	}

	public INewTerminalState RdyToSpawnState => this.GetStateById("RdyToSpawn");
	public INewTerminalState SpawnState => this.GetStateById("Spawn");

	private void AuthKillSpawned()
	{
		// The early return skips SetDirty when there is nothing to remove.
		if (this.Data.Enemies.Count <= 0)
		{
			return;
		}

		foreach (UID enemy in this.Data.Enemies)
		{
			// The null-conditional skips UIDs the creator no longer resolves; the list is still
			// cleared after the loop.
			this.Locator.ObjectCreator.Get(enemy)?.Remove();
		}
		this.Data.Enemies.Clear();
		this.SetDirty();
	}

	private class RdyToSpawn : NewTerminalState<EnemySpawner>
	{
		public RdyToSpawn(EnemySpawner terminal) : base(terminal) {}
		public override string Id => "RdyToSpawn";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			this.Terminal.AuthKillSpawned();
		}
	}

	private class Spawn : NewTerminalState<EnemySpawner>
	{
		public Spawn(EnemySpawner terminal) : base(terminal) { }
		public override string Id => "Spawn";

		public override void AuthEnterState()
		{
			base.AuthEnterState();
			// Old spawns are removed and the list cleared before the new requests go out, so the
			// callbacks only add the fresh enemies.
			this.Terminal.AuthKillSpawned();
			foreach (Transform t in this.Terminal._spawnPositions)
			{
				this.Terminal.Locator.ObjectCreator.RequestCreateWithPosition(this.Terminal._enemyID, t.position, Quaternion.identity,
					(NetIdentity identity) => this.Terminal.SendCommand(new EnemySpawnerAddEnemyCmd { Enemy = identity.UID }), false);
			}
		}
	}
}
