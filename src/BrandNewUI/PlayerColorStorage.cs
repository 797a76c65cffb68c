/*
 * Looks up a colour and an icon per PlayerCharacter from an Inspector-filled list on this asset.
 * Each lookup takes the first matching entry. A character with no entry gets Color.white from
 * GetColor and null from GetIcon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
	[CreateAssetMenu(fileName = "PlayerColorStorage", menuName = "UI/Data/PlayerColorStorage")]
	public class PlayerColorStorage : ScriptableObject
	{
		[Serializable]
		private class PlayerColor
		{
			public PlayerCharacter Character;

			public Color Color;

			public Sprite Icon;
		}

		[SerializeField]
		private List<PlayerColor> m_PlayerColors;

		/// <summary>
		/// White is the fallback, so callers always receive a usable colour even for an unlisted
		/// character.
		/// </summary>
		public Color GetColor(PlayerCharacter player)
		{
			PlayerColor playerColor = m_PlayerColors.FirstOrDefault((PlayerColor p) => p.Character == player);
			if (playerColor == null)
			{
				return Color.white;
			}
			return playerColor.Color;
		}

		public Sprite GetIcon(PlayerCharacter player)
		{
			PlayerColor playerColor = m_PlayerColors.FirstOrDefault((PlayerColor p) => p.Character == player);
			if (playerColor == null)
			{
				return null;
			}
			return playerColor.Icon;
		}
	}
}
