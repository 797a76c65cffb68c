/*
 * Asset holding editor-filled icon lists for map tiles, keyed by string ID, and for map objects,
 * keyed by MapObjectType, with lookups that turn a key into its sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrandNewUI
{
	[CreateAssetMenu(fileName = "MapTileIconStorage", menuName ="Data/MapTileIconStorage", order = 1)]
	public class MapIconStorage : ScriptableObject
	{
		[Serializable]
		public class ObjectIconData : IconData
		{
			public MapObjectType ObjectType;
		}

		[Serializable]
		public class IconData
		{
			public string IconID;
			public string IconShowedText;
			public Sprite Icon;
		}

		[SerializeField]
		List<IconData> m_TileIcons = new List<IconData>();
		[SerializeField]
		List<ObjectIconData> m_ObjectIcons = new List<ObjectIconData>();
		[SerializeField]
		private Sprite m_ZoneSprite;

		public List<IconData> TileIcons { get { return m_TileIcons; } }
		public List<ObjectIconData> ObjectIcons { get { return m_ObjectIcons; } }

		/// <summary>
		/// Linear search where the first entry with a matching type wins, so later duplicates are
		/// never returned; null comes back when nothing matches.
		/// </summary>
		public Sprite GetObjectIcon(MapObjectType objectID)
		{
			for (int i = 0; i < m_ObjectIcons.Count; i++)
			{
				if (m_ObjectIcons[i].ObjectType == objectID)
				{
					return m_ObjectIcons[i].Icon;
				}
			}

			return null;
		}

		/// <summary>
		/// Same first-match search by exact string ID, returning null for an unknown ID.
		/// </summary>
		public Sprite GetTileIcon(string tileID)
		{
			for (int i = 0; i < m_TileIcons.Count; i++)
			{
				if (m_TileIcons[i].IconID == tileID)
				{
					return m_TileIcons[i].Icon;
				}
			}

			return null;
		}
	}
}
