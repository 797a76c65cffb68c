/*
 * Adds a Changed event carrying an Item, an authority flag and a health decrease to
 * IItemModelSimplest.
 */
using System;

public interface IItemModelSimple : IItemModelSimplest
{
	event Action<Item> Changed;

	bool HasAuthority { get; }

	void AuthDecreaseHealth(float delta);
}
