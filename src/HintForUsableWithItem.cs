/*
 * Hint view with two parts, a plain use hint and a use-with-item hint. Each part can be toggled,
 * and the item part can be faded to 0.2 alpha or restored to 1. Fading cross-fades every Graphic
 * under the item root, ignoring time scale.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrandNewUI;

public class HintForUsableWithItem : UIHint
{
	private const float FADED_HINT_ALPHA = 0.2f;

	private const float HINT_FADE_DURATION = 0.25f;

	[SerializeField]
	private GameObject m_UseWithItemHintRoot;

	[SerializeField]
	private GameObject m_UseHintRoot;

	[SerializeField]
	private Text m_UseWithItemText;

	private List<Graphic> m_UsableWithItemGraphics;

	/// <summary>
	/// Collected lazily, including inactive children, so graphics under a hidden root still fade.
	/// The list is collected again if it is found empty.
	/// </summary>
	private List<Graphic> UsableWithItemGraphics
	{
		get
		{
			if (m_UsableWithItemGraphics == null || m_UsableWithItemGraphics.Count == 0)
			{
				m_UsableWithItemGraphics = new List<Graphic>();
				m_UseWithItemHintRoot.GetComponentsInChildren(includeInactive: true, m_UsableWithItemGraphics);
			}
			return m_UsableWithItemGraphics;
		}
	}

	public void SetUseWithItemText(string text)
	{
		m_UseWithItemText.text = text;
	}

	public void SetUseWithItemHintActive(bool active)
	{
		m_UseWithItemHintRoot.SetActive(active);
	}

	public void kostyl_SetUseHintRootActive(bool active)
	{
		m_UseHintRoot.SetActive(active);
	}

	/// <summary>
	/// With animated false the duration is 0 and the alpha changes at once, while true takes 0.25
	/// seconds.
	/// </summary>
	public void SetUseWithItemHintUnfaded(bool unfaded, bool animated)
	{
		if (unfaded)
		{
			CrossFadeAlphaItemHint(1f, animated ? 0.25f : 0f);
		}
		else
		{
			CrossFadeAlphaItemHint(0.2f, animated ? 0.25f : 0f);
		}
	}

	private void CrossFadeAlphaItemHint(float alpha, float duration)
	{
		foreach (Graphic usableWithItemGraphic in UsableWithItemGraphics)
		{
			usableWithItemGraphic.CrossFadeAlpha(alpha, duration, ignoreTimeScale: true);
		}
	}
}
