/*
 * Keeps a row of effect icons in sync with the player's effects. Events add and remove rows, and
 * each frame pushes current effect data into them. Effects whose IDs are in the food or healing
 * lists share one combined row looked up under the matching group ID. Rows whose shown progress
 * reaches about zero are removed as well. Each row is tinted according to whether its ID appears
 * in the buff or debuff list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BrandNewUI
{
	public class EffectsRoot : PlayerUIBehaviour
	{
		[SerializeField] private EffectUI m_EffectUIPrefab;
		[SerializeField] private CombinedEffectUI m_FoodEffectUIPrefab;
		[SerializeField] private CombinedEffectUI m_HealingEffectUIPrefab;
		[SerializeField] private List<string> m_Buffs = new List<string>();
		[SerializeField] private List<string> m_Debuffs = new List<string>();
		[SerializeField] private List<string> m_FoodID = new List<string>();
		[SerializeField] private List<string> m_HealingID = new List<string>();
		[SerializeField] private string m_FoodGroupID;
		[SerializeField] private string m_HealingGroupID;

		/// <summary>
		/// Live rows in creation order. A row leaves this list as soon as removal starts, while its
		/// fade-out is still running.
		/// </summary>
		private readonly List<IEffectUI> m_Effects = new List<IEffectUI>();

		private HashSet<string> m_BuffsHashSet;
		/// <summary>
		/// Each set is built once from its serialized list on first use. Later edits to the list
		/// are not picked up.
		/// </summary>
		private HashSet<string> Buffs => m_BuffsHashSet ?? (m_BuffsHashSet = new HashSet<string>(m_Buffs));

		private HashSet<string> m_DebuffsHashSet;
		private HashSet<string> Debuffs => m_DebuffsHashSet ?? (m_DebuffsHashSet = new HashSet<string>(m_Debuffs));

		private HashSet<string> m_FoodHashSet;
		private HashSet<string> FoodID=> m_FoodHashSet ?? (m_FoodHashSet = new HashSet<string>(m_FoodID));

		private HashSet<string> m_HealingHashSet;
		private HashSet<string> HealingID => m_HealingHashSet ?? (m_HealingHashSet = new HashSet<string>(m_HealingID));
		
		/// <summary>
		/// Existing effects are replayed through OnEffectAdded, so rows appear for effects the
		/// player already had before subscribing.
		/// </summary>
		protected override void OnInit()
		{
			Player.EffectAdded += OnEffectAdded;
			Player.EffectRemoved += OnEffectRemoved;

			foreach (var effect in Player.Effects)
			{
				OnEffectAdded(effect);
			}
		}

		protected override void OnUninit()
		{
			Player.EffectAdded -= OnEffectAdded;
			Player.EffectRemoved -= OnEffectRemoved;
		}

		protected override void OnUpdate()
		{
			foreach (var effect in Player.Effects)
			{
				OnEffectUpdated(effect);
			}

			for (var i = 0; i < m_Effects.Count; i++)
			{
				if (m_Effects[i].Progress <= 0.01f)
				{
					RemoveUI(m_Effects[i].ID);
					// Steps back one index because RemoveUI shifted the following rows down by
					// one.
					--i;
				}
			}
		}

		private void OnEffectAdded(Effect effect)
		{
			if (effect == null)
			{
				Debug.LogError("EffectsRoot: tried to add null effect!");
				return;
			}

			var isFood = m_FoodID.Contains(effect.Id);
			var isHealing = m_HealingID.Contains(effect.Id);

			IEffectUI effectUI;

			if (isFood)
			{
				// Food and healing effects look for the shared group row rather than a row with
				// their own ID.
				effectUI = m_Effects.FirstOrDefault(e => e.ID == m_FoodGroupID);
			}
			else if (isHealing)
			{
				effectUI = m_Effects.FirstOrDefault(e => e.ID == m_HealingGroupID);
			}
			else
			{
				effectUI = m_Effects.FirstOrDefault(e => e.ID == effect.Id);
			}

			// If a matching row already exists, the event adds nothing, which also stops duplicate
			// adds from creating a second row.
			if (effectUI != null) return;

			var iconSprite = Resources.Load<Sprite>(effect.Icon);

			// Plain effects without a loadable icon get no row. Food and healing rows are created
			// even without an icon.
			if (iconSprite == null && !isFood && !isHealing)
				return;

			if (isFood)
			{
				effectUI = Instantiate(m_FoodEffectUIPrefab, transform);
			}
			else if (isHealing)
			{
				effectUI = Instantiate(m_HealingEffectUIPrefab, transform);
			}
			else
			{
				effectUI = Instantiate(m_EffectUIPrefab, transform);
			}

			EffectType type;

			// Food and healing always count as buffs. An ID in neither list gets the Unknown type,
			// which EffectUI shows in yellow.
			if (m_Buffs.Contains(effect.Id) || isFood || isHealing)
			{
				type = EffectType.Buff;
			}
			else if (m_Debuffs.Contains(effect.Id))
			{
				type = EffectType.Debuff;
			}
			else
			{
				type = EffectType.Unknown;
			}
			
			effectUI.Init(effect, type);
			m_Effects.Add(effectUI);
		}

		private IEffectUI FindFirstEffectWithID(string id)
		{
			for (var i = 0; i < m_Effects.Count; i++)
			{
				if (m_Effects[i].ID == id)
				{
					return m_Effects[i];
				}
			}

			return null;
		}

		private void OnEffectUpdated(Effect effect)
		{
			// Only an exactly zero percent is skipped, so a row keeps its last data rather than
			// receiving zero.
			if (effect.Percent == 0f)
			{
				return;
			}

			var isFood = FoodID.Contains(effect.Id);
			var isHealing = HealingID.Contains(effect.Id);

			IEffectUI effectUI;

			if (isFood)
			{
				effectUI = FindFirstEffectWithID(m_FoodGroupID);
			}
			else if (isHealing)
			{
				effectUI = FindFirstEffectWithID(m_HealingGroupID);
			}
			else
			{
				effectUI = FindFirstEffectWithID(effect.Id);
			}

			effectUI?.UpdateEffect(effect);
		}

		private void OnEffectRemoved(Effect effect)
		{
			RemoveUI(effect.Id);
		}

		/// <summary>
		/// Only the first row with this ID is removed. Delete then fades it out and destroys it.
		/// </summary>
		private void RemoveUI(string id)
		{
			var ui = m_Effects.FirstOrDefault(e => e.ID == id);
			if (ui != null)
			{
				m_Effects.Remove(ui);
				ui.Delete();
			}
		}
	}
}
