/*
 * Plays a click sound when a permitted player uses it; Use returns false on both paths.
 */
using UnityEngine;

public class GabensPhoto : ItemUsable
{
	public Sprite photo;

	public override bool Use(Player sender)
	{
		if (!CanBeUsedBy(sender))
			return false;
		BackgroundSound.instance.PlaySound("MouseClick", 0);
		return false;
	}
}
