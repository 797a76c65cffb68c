/*
 * A scroll view over the tile map that zooms around the cursor. Awake finds the grid, focus
 * parameters and coordinates panel. Start records the base grid spacing, sets a 1.3 zoom and
 * centers on the local player. Each wheel step moves the pivot under the cursor, rescales the
 * content within limits, counter-scales the icons, adjusts grid spacing and content size, and
 * clamps the scroll position.
 */
using UnityEngine.UI;

using UnityEngine;
using UnityEngine.EventSystems;

namespace WildMap
{
	public class MapFocus : ScrollRect
	{
		[SerializeField] private float m_ScaleSpeed = 0.1f;
		public Limitation m_ScaleLimitation = new Limitation(0.2f, 2f);

		private Vector2 m_MapCenter;
		private GridLayoutGroup m_gridLayoutGroup = null;
		private MapFocusParameters m_mapFocusParameters = null;
		private CoordinatesPanel m_coordinatesPanel = null;

		private float m_baseSpacing = 0;
		private Vector3 m_iconsScale;

		public GridLayoutGroup GridLayoutGroup { get { return m_gridLayoutGroup; } }

		public Vector3 IconsScale
		{
			get
			{
				// Until the first zoom, m_iconsScale is still zero, so half scale is returned as a
				// default.
				if (m_iconsScale == Vector3.zero) return new Vector3(0.5f, 0.5f, 0.5f);
				else return m_iconsScale;
			}
		}

		public float scaleSpeed { get { return m_ScaleSpeed; } }

		private void Awake()
		{
			m_gridLayoutGroup = GetComponentInChildren<GridLayoutGroup>();
			m_mapFocusParameters = GetComponentInChildren<MapFocusParameters>();
			m_coordinatesPanel = GetComponent<CoordinatesPanel>();
		}

		public void Start()
		{
			m_baseSpacing = m_gridLayoutGroup.spacing.x;

			content.pivot = new Vector2(0.5f, 0.5f);
			content.localScale = new Vector3(1.3f, 1.3f, 1f);

			FocusOnPlayer();
		}		
		
		public bool PlayerIconIsVisible()
		{
			RectTransform playerImageRTF = IconsCreator.instance.GetTObjectByName(Profile.netNick).mapObject.GetComponentInChildren<Image>().rectTransform;
			return RectTransformUtility.RectangleContainsScreenPoint(viewport, playerImageRTF.position);
		}

		public void FocusOnPlayer()
		{
			Vector3 playerPos = FindObjectOfType<NetManager>().LocalPlayerServiceLocator.LocalPlayer.Position;
			// The position is negated so the player's map point lands on the centered pivot, then
			// scaled: map position (100, 40) at scale 1.3 gives (-130, -52).
			Vector2 coordPos = -IconsCreator.instance.GetMapPosition(playerPos);

			content.pivot = new Vector2(0.5f, 0.5f);

			coordPos *= content.localScale.x;
			content.anchoredPosition = coordPos;
		}

		public override void OnScroll(PointerEventData eventData)
		{
			if (eventData.IsScrolling())
			{
				RectTransform contentRTF = content.GetComponent<RectTransform>();
				Camera contentCamera = content.GetComponentInParent<Camera>();

				Vector2 localPos = Vector2.zero;

				RectTransformUtility.ScreenPointToLocalPointInRectangle(contentRTF, eventData.position, contentCamera, out localPos);
				// Turns the pivot-relative point into a fraction of the content size plus the old
				// pivot: local (50, 0), size (1000, 500) and pivot (0.5, 0.5) give (0.55, 0.5).
				localPos = new Vector2(localPos.x / content.sizeDelta.x, localPos.y / content.sizeDelta.y);
				localPos = localPos + content.pivot;

				content.pivot = localPos;
				// Placing the content at the cursor after moving the pivot keeps the pointed-at
				// spot still while scaling.
				content.position = eventData.position;
				
				// A +1 notch at speed 0.1 turns 1.3 into 1.4; the result is clamped to the range
				// 0.2 through 2.
				content.localScale += m_ScaleSpeed * Vector3.one * eventData.scrollDelta.y;
				var contentScale = Mathf.Clamp(content.localScale.x, m_ScaleLimitation.minimum, m_ScaleLimitation.maximum);
				content.localScale = new Vector3(contentScale, contentScale, 1);

				SetIconsScale();
				ResizeGridSpacingByScale(eventData.scrollDelta);

				horizontalNormalizedPosition = Mathf.Clamp(horizontalNormalizedPosition, 0, 1);
				verticalNormalizedPosition = Mathf.Clamp(verticalNormalizedPosition, 0, 1);
			}
		}

		private void ResizeGridSpacingByScale(Vector2 scrollDelta)
		{
			var maxSpacing = m_mapFocusParameters.MaxSpacing;
			var resizeValue = m_mapFocusParameters.ResizeValue;

			// Spacing changes only while the scale is strictly between the limits. It shrinks as
			// the wheel zooms in and is clamped between the base spacing and MaxSpacing.
			if (content.localScale.x > m_ScaleLimitation.minimum && content.localScale.x < m_ScaleLimitation.maximum)
			{
				GridLayoutGroup.spacing -= resizeValue * Vector2.one * scrollDelta.y;

				var newSpacingValue = Mathf.Clamp(GridLayoutGroup.spacing.y, m_baseSpacing, maxSpacing);
				GridLayoutGroup.spacing = new Vector2(newSpacingValue, newSpacingValue);
			}

			float cellSize = GridLayoutGroup.cellSize.x + GridLayoutGroup.spacing.x;
			content.sizeDelta = new Vector2(cellSize * World.current.Width, cellSize * World.current.Height);

			m_coordinatesPanel.ResizeCoords(scrollDelta, content.localScale);
		}

		private void SetIconsScale()
		{
			// The inverse of the zoom keeps icons the same size on screen: zoom 2 gives 0.5.
			m_iconsScale = Vector2.one / content.localScale.y;
			var iconsCreator = IconsCreator.instance;
			var tObjects = iconsCreator.tObjects;

			for (int i = 0; i < tObjects.Count; i++)
			{
				tObjects[i].mapObject.transform.localScale = m_iconsScale;
			}

			foreach (var t in tObjects)
			{
				// Tile icons are moved onto the grid child named by their id.
				if (((InfoIcon)t).IsTileIcon)
				{
					t.mapObject.transform.position = GetTileImagePos(t.id);
				}
			}

			if (iconsCreator.DeathPlaceIcon != null)
			{
				iconsCreator.UpdateDeathIconPosition();
			}
		}

		private Vector3 GetTileImagePos(string name)
		{
			return GridLayoutGroup.transform.Find(name).position;
		}

		public class Limitation
		{
			public float minimum;
			public float maximum;

			public Limitation(float min,float max)
			{
				minimum = min;
				maximum = max;
			}
		}
	}
}
