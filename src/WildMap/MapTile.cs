/*
 * A map tile. CreateMapTile builds an opaque black UI image of the map creator's tile size under
 * the given parent. The image gets a LayoutElement, is named "x - y" from the tile's index, and
 * ignores raycasts. GetWorldPosition derives a position from the index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WildMap
{
	public class MapTile
	{
		public GameObject m_GameObject;

		private Image m_Image;
		public Image image
		{
			get { return m_Image; }
			set { m_Image = value; }
		}

		private bool Is_Opened;
		public bool is_Opened
		{
			get { return Is_Opened; }
			set { Is_Opened = value; }
		}

		public Index index;

		private Vector2 startPosition = new Vector2(50, -50);
		Color[] colors = new Color[]
		{
			Color.yellow, Color.magenta, Color.red, Color.blue, Color.cyan, Color.green, Color.white, Color.grey
		};

		public MapTile(Index index)
		{
			this.index = index;
		}

		public static MapTile CreateMapTile(Index index, Transform p_ParentTransform)
		{
			var mapTile = new MapTile(index);

			var tileWidth = MapCreator.instance.tileWidth;
			var tileHeight = MapCreator.instance.tileHeight;

			mapTile.image = UITools.CreateImage(null, new Rect(0, 0, tileWidth, tileHeight));
			mapTile.image.transform.SetParent(p_ParentTransform);
			mapTile.image.gameObject.AddComponent<LayoutElement>();
			
			mapTile.image.rectTransform.position = Vector3.one;
			// Setting anchoredPosition after position means the zero anchored offset is what
			// remains.
			mapTile.image.rectTransform.anchoredPosition = Vector2.zero;
			mapTile.image.transform.localScale = Vector3.one;

			mapTile.image.color = new Color(0, 0, 0, 1);
			mapTile.image.name = index.x + " - " +  index.y;
			mapTile.image.raycastTarget = false;

			return mapTile;
		}

		public void InitMapTile()
		{
		}

		public void SetColor(bool isColor)
		{
		}

		public void InstTileIcon()
		{			
		}

		public Vector2 GetWorldPosition()
		{
			float tileWidth = MapCreator.instance.tileWidth;
			float tileHeight = MapCreator.instance.tileHeight;

			// Positions start at (50, -50), with x growing right and y growing downward; index (2,
			// 3) with 100 by 100 tiles gives (250, -350).
			var worldPos = new Vector2(startPosition.x + index.x * tileWidth, startPosition.y - index.y * tileHeight);
			return worldPos;
		}
	}
}
