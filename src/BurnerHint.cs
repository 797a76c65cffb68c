/*
 * Shows the roast line of a burner hint and fades it depending on whether the held item can be
 * roasted in this burner. SetRoastItem hides the line, or shows it and cross-fades all of its
 * graphics to 0.2 alpha (blocked) or 1 (usable) over 0.25 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrandNewUI;

public class BurnerHint : UIHint
{
	[SerializeField]
	private GameObject m_RoastItemRoot;

	[SerializeField]
	private Text m_RoastItem;

	private List<Graphic> m_AllGraphics;

	/// <summary>
	/// Collected lazily, including inactive children, and collected again whenever the cached list
	/// is empty.
	/// </summary>
	private List<Graphic> AllGraphics
	{
		get
		{
			if (m_AllGraphics == null || m_AllGraphics.Count == 0)
			{
				m_AllGraphics = new List<Graphic>();
				m_RoastItemRoot.GetComponentsInChildren(includeInactive: true, m_AllGraphics);
			}
			return m_AllGraphics;
		}
	}

	public void SetRoastItem(Item item, Burner burner)
	{
		// The line is hidden while something is already roasting or when the burner is not lit.
		if (burner.IsRoasting || !burner.IsBurning)
		{
			m_RoastItemRoot.SetActive(value: false);
			return;
		}
		m_RoastItemRoot.SetActive(value: true);
		m_RoastItem.text = "Interface:Burner:RoastItem".T().ToUpper();
		Burned value;
		// The line fades when nothing is held, the item has no Burned entry, or the stack is too
		// small. For example, an entry needing itemCount 3 with a held Count of 2 fades it.
		if (item == null || !BurningSystem.instance.burneds.TryGetValue(item.id, out value) || value.itemCount > (int)item.Count)
		{
			foreach (Graphic allGraphic in AllGraphics)
			{
				allGraphic.CrossFadeAlpha(0.2f, 0.25f, ignoreTimeScale: true);
			}
			return;
		}
		// Items marked inFurnace stay faded unless this burner is a furnace or a fireplace.
		if (value.inFurnace && !burner.IsFurnace && !burner.IsFireplace)
		{
			foreach (Graphic allGraphic2 in AllGraphics)
			{
				allGraphic2.CrossFadeAlpha(0.2f, 0.25f, ignoreTimeScale: true);
			}
			return;
		}
		foreach (Graphic allGraphic3 in AllGraphics)
		{
			allGraphic3.CrossFadeAlpha(1f, 0.25f, ignoreTimeScale: true);
		}
		// The label is reset to the roast text above on each call, so the smelt text only replaces
		// it for inFurnace items.
		if (value.inFurnace)
		{
			m_RoastItem.text = "Interface:Burner:SmeltItem".T().ToUpper();
		}
	}
}
