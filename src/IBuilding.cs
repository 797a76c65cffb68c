/*
 * Building contract adding entry, locking, an inventory, a window type and per-player presence
 * checks on top of IBuildable.
 */
using UnityEngine;

public interface IBuilding : IBuildable, IObjectModel, IStatHolder
{
	bool IsEnterable { get; }

	bool LockedForOrherPlayers { get; }

	KeyValueStorage.UID OwnerUID { get; }

	KeyValueStorage.UID UID { get; }

	BrandNewUI.WindowType WindowType { get; }

	Inventory Inventory { get; }

	string EffectId { get; }

	void CmdAddUser(KeyValueStorage.UID uid);

	bool IsInBuilding(KeyValueStorage.UID playerUID);
}
