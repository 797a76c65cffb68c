/*
 * An InfoIcon subclass whose constructor passes every argument straight to InfoIcon.
 */
using UnityEngine;

namespace WildMap
{
	public class PlayerIcon : InfoIcon
	{
		public PlayerIcon(string name, Vector2 position, Transform p_ParentTransform, Sprite baseSprite) : base(name, position, p_ParentTransform, baseSprite)
		{
		}
	}
}
