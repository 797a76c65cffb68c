/*
 * A singleton that loads the map's font and icon sprites from Resources. Player, agony,
 * look-direction, death, death-place and quest sprites are kept in fields exposed through
 * read-only properties. Building icons go into a dictionary keyed by building ID and are read
 * through buildIconsSprite, which returns null for an unknown ID.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WildMap
{
	public class MapSpritesData : Singleton<MapSpritesData>
	{
		private const string m_BuildIconsPathFile = "Textures/Interface/MapWindow/Icons/";
		private Sprite m_QuestIconSprite;

		private Dictionary<string, Sprite> m_BuildIconsSprites = new Dictionary<string, Sprite>();

		private Sprite m_PlayerSprite;
		private Sprite m_PlayeraAgonySprite;
		private Sprite m_PlayeDirectionSprite;
		private Sprite m_DeathSprite;
		private Sprite m_DeathPlaceSprite;

		private Font m_Font;


		public Sprite buildIconsSprite(string id)
		{
			// Resources.Load returns null for a missing asset, so even a known ID can map to a
			// null sprite.
			if (!m_BuildIconsSprites.ContainsKey(id)) return null;
			return m_BuildIconsSprites[id];
		}

		public Sprite questIconSprite { get { return m_QuestIconSprite; } }
		public Sprite playerSprite { get { return m_PlayerSprite; } }
		public Sprite playerAgonySprite { get { return m_PlayeraAgonySprite; } }
		public Sprite playerFovSprite { get { return m_PlayeDirectionSprite; } }
		public Sprite deathSprite { get { return m_DeathSprite; } }
		public Sprite DeathPlaceSprite { get { return m_DeathPlaceSprite; } }
		public Font font { get { return m_Font; } }

		public MapSpritesData()
		{
			// Loading in the constructor means the assets are loaded as the instance is created.
			load();
		}

		public void load()
		{
			// Any exception is caught and logged, leaving whatever loaded before it in place. For
			// example, Add throws on duplicate keys if load runs a second time on the same
			// instance.
			try
			{				
				m_Font = Resources.Load<Font>("Fonts/msyh");

				///PLAYER
				m_PlayerSprite = Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Player");
				m_PlayeraAgonySprite = Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Player_Agony");
				m_PlayeDirectionSprite = Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Player_Look");

				m_DeathSprite = Resources.Load<Sprite>("Textures/Interface/death_icon");
				m_DeathPlaceSprite = Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_DeathPlace");
				m_QuestIconSprite = Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Quest");

				m_BuildIconsSprites.Add("airplane_icon", Resources.Load<Sprite>(m_BuildIconsPathFile + "Airplane_Icon"));
				m_BuildIconsSprites.Add("Campfire", Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Campfire"));
				m_BuildIconsSprites.Add("Shelter", Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Shelter"));
				m_BuildIconsSprites.Add("tailofplane_icon", Resources.Load<Sprite>(m_BuildIconsPathFile + "TailofPlane_Icon"));
				m_BuildIconsSprites.Add("Workshop", Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Workshop"));
				m_BuildIconsSprites.Add("Resourcery", Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Resourcery"));
				m_BuildIconsSprites.Add("Chest", Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Chest"));
				// Sleigh reuses the chest sprite.
				m_BuildIconsSprites.Add("Sleigh", Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Chest"));
				m_BuildIconsSprites.Add("Sign", Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Sign"));
				m_BuildIconsSprites.Add("Furnace", Resources.Load<Sprite>(m_BuildIconsPathFile + "Map_icon_Furnace"));
			}
			catch
			{
				Debug.LogError("Cant load sprites");
			}
		}

	}
}
