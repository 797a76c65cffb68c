/*
 * Usable object contract for plain use or use with an item by a player, each with a matching
 * permission check.
 */
using UnityEngine;

public interface IUsable
{
	KeyValueStorage.UID UID { get; }

	bool Use(Player sender);

	bool UseWithItem(Player sender, Item item);

	bool CanBeUsedBy(Player sender);

	bool CanBeUsedWithItemBy(Player sender, Item item);

	bool IsEnabled { get; }

	GameObject GameObject { get; }
}
