/*
 * A TObject subclass whose constructor forwards name, position and parent unchanged, so TObject
 * builds the map object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WildMap
{
	public class BackgroundIcon : TObject
	{
		private GameObject m_Background;

		public BackgroundIcon(string name, Vector2 position, Transform p_ParentTransform) : base(name, position, p_ParentTransform)
		{
		}

		private void CreateImage()
		{			
			var image = m_Background.GetComponent<Image>();
			var sprite = SpritesCollection.GetInstance().GetSprite("map_icon_bg");
			image.rectTransform.SetParent(m_MapObject.transform);
			image.rectTransform.localPosition = Vector3.zero;
			image.rectTransform.localScale = Vector3.one;
			// The image is sized to the sprite's pixel rect, so the background draws at native
			// size.
			image.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
			image.sprite = sprite;
		}
	}
}
