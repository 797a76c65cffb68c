/*
 * Shows one door quest key box. A found key shows its number on a key-colored background, while a
 * missing key shows two random symbols that change periodically.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
	public class TheDoorQuestBox : MonoBehaviour
	{
		[SerializeField]
		private Color m_HasKeyColor;
		[SerializeField]
		private Color m_ColorWithoutKey;

		[SerializeField]
		[Header("References")]
		private Image m_Background;
		[SerializeField]
		private Text m_KeyText;
		[SerializeField]
		private Text m_NoKeyText;

		[SerializeField]
		[Header("Data")]
		private float m_ChangeSymbolsPeriod = 0.05f;
		[SerializeField]
		private List<char> m_Characters = new List<char>
		{
			'$',
			'#',
			'@',
			'*',
			'!',
			'^',
			':',
			'(',
			')'
		};

		private bool m_HasKey;

		private StringBuilder m_Builder = new StringBuilder();

		private PeriodicUpdater m_Updater;

		/// <summary>
		/// The period is read only once here, so later changes to m_ChangeSymbolsPeriod do not
		/// alter the rate. The character list must hold at least one entry for the indexing to
		/// work.
		/// </summary>
		private void Awake()
		{
			m_Updater = new PeriodicUpdater(delegate
			{
				if (!m_HasKey)
				{
					m_Builder.Length = 0;
					m_Builder.Capacity = 0;
					m_Builder.Append(m_Characters[UnityEngine.Random.Range(0, m_Characters.Count)]).Append(m_Characters[UnityEngine.Random.Range(0, m_Characters.Count)]);
					m_NoKeyText.text = m_Builder.ToString();
				}
			}, m_ChangeSymbolsPeriod);
		}

		public void Toggle(bool hasKey)
		{
			m_HasKey = hasKey;
			m_NoKeyText.gameObject.SetActive(!m_HasKey);
			m_KeyText.gameObject.SetActive(m_HasKey);
			m_Background.color = ((!m_HasKey) ? m_ColorWithoutKey : m_HasKeyColor);
		}

		public void SetKey(int key)
		{
			m_KeyText.text = key.ToString();
		}

		/// <summary>
		/// Replaces the color set by Toggle; a later Toggle call sets it back.
		/// </summary>
		public void SetUnlockedColor(Color col)
		{
			m_Background.color = col;
		}

		private void Update()
		{
			// Drives the symbol refresh; without this call the text never changes.
			m_Updater.Update();
		}
	}
}
