/*
 * A map icon with a title panel that starts hidden. The constructor builds a sliced background
 * under the map object and adds a text child showing the name. It makes the panel fit the text's
 * width with padding, then attaches an InfoPointer that is handed the panel. UpdateSprite swaps
 * the icon image only when the sprite actually differs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WildMap
{
	public class InfoIcon : MapIcon
	{
		private GameObject m_InfoPanel;

		private Text m_text;

		private bool m_isTileIcon;

		public uint objectUid;

		public GameObject infoPanel { get { return m_InfoPanel; } }
		public Text Text { get { return m_text; } set { m_text = value; } }
		public bool IsTileIcon { get { return m_isTileIcon; } set { m_isTileIcon = value; } }

		public InfoIcon(string name, Vector2 position, Transform p_ParentTransform, Sprite sprite) : base(name, position, p_ParentTransform, sprite)
		{
			m_InfoPanel = new GameObject("Info");
			m_InfoPanel.AddComponent<Image>();

			CreateImage();
			CreateInfoText(name);
			AddInfoPointer();
		}

		private void CreateImage()
		{
			var image = m_InfoPanel.GetComponent<Image>();
			var sprite = SpritesCollection.GetInstance().GetSprite("map_title_bg");
			image.rectTransform.SetParent(m_MapObject.transform);
			image.rectTransform.sizeDelta = new Vector2(80, 40);
			image.sprite = sprite;
			// Both anchors sit at the parent's lower-left corner, so anchoredPosition (50, 80)
			// places the panel 50 right and 80 up from that corner.
			image.rectTransform.anchorMin = Vector2.zero;
			image.rectTransform.anchorMax = Vector2.zero;
			image.rectTransform.localScale = Vector2.one;
			image.rectTransform.anchoredPosition = new Vector2(50, 80);
			image.type = Image.Type.Sliced;
		}

		private void CreateInfoText(string name)
		{
			var text = new GameObject("Text").AddComponent<Text>();
			m_text = text;

			text.transform.SetParent(m_InfoPanel.transform);
			text.font = MapSpritesData.GetInstance().font;
			text.transform.localScale = new Vector2(1, 1);
			text.rectTransform.anchoredPosition = Vector2.zero;
			text.rectTransform.sizeDelta = new Vector2(160, 40);
			text.text = name;
			text.fontSize = 22;
			text.alignment = TextAnchor.MiddleCenter;
			text.raycastTarget = false;

			AddContentSizeFitter();
			m_InfoPanel.gameObject.SetActive(false);
		}

		private void AddInfoPointer()
		{
			m_MapObject.AddComponent<InfoPointer>();
			m_MapObject.GetComponent<InfoPointer>().infoPanel = m_InfoPanel;
		}

		private void AddContentSizeFitter()
		{
			var layoutHelper = m_InfoPanel.AddComponent<HorizontalLayoutGroup>();
			var fitter = m_InfoPanel.AddComponent<ContentSizeFitter>();
			layoutHelper.childAlignment = TextAnchor.MiddleCenter;
			// The text's height is left alone while the fitter widens the panel to the text's
			// preferred width plus 20 on each side; for example, text 100 wide gives a panel 140
			// wide.
			layoutHelper.childControlHeight = layoutHelper.childForceExpandHeight = false;
			layoutHelper.padding.left = 20;
			layoutHelper.padding.right = 20;
			fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
		}

		public void UpdateSprite(Sprite s)
		{
			// A matching sprite skips the rebuild; otherwise UpdateImage re-parents the icon image
			// and resizes it to the new sprite's pixel size.
			if (s == m_MapIconImage.sprite) return;
			UpdateImage(s);
		}
	}
}
