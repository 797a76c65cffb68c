/*
 * A background icon that adds a child image showing the given sprite. The constructor creates the
 * Icon object with an Image. UpdateImage parents that image under the map object, centers it at
 * unit scale and sizes it to the sprite's pixel rect, so it can be called again to swap sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WildMap
{
	public class MapIcon : BackgroundIcon
	{
		protected GameObject m_MapIcon;
		protected Image m_MapIconImage;

		public MapIcon(string name, Vector2 position, Transform p_ParentTransform, Sprite sprite) : base(name, position, p_ParentTransform)
		{
			m_MapIcon = new GameObject("Icon");
			m_MapIcon.AddComponent<Image>();

			UpdateImage(sprite);
		}

		protected void UpdateImage(Sprite sprite)
		{
			m_MapIconImage = m_MapIcon.GetComponent<Image>();
			m_MapIconImage.rectTransform.SetParent(m_MapObject.transform);
			m_MapIconImage.rectTransform.localPosition = Vector3.zero;
			m_MapIconImage.rectTransform.localScale = Vector3.one;
			m_MapIconImage.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
			m_MapIconImage.sprite = sprite;
		}
	}
}
