/*
 * Colors a stat bar, its fill and its icon alike: gray when dead, a critical red when value over
 * max falls below CriticalStateScript.critical, otherwise the stat type's color, and reports that
 * critical flag through Danger.
 */
using UnityEngine;
using UnityEngine.UI;

public class LifeStatBarRed : StatListener
{
	public delegate void DangerDelegate(StatType type, bool value);

	private Color criticalColor = new Color(0.7372549f, 0.2509804f, 0.23921569f, 0.88235295f);

	private Color deathColor = new Color(0.5f, 0.5f, 0.5f, 0.8f);

	public DangerDelegate Danger;

	public Image selfBar;

	public Image fillBar;

	public Image curIcon;

	private bool isShining;

	private bool isDead;

	public Color color
	{
		get
		{
			return selfBar.color;
		}
		set
		{
			Image image = selfBar;
			Color color2 = (fillBar.color = (curIcon.color = value));
			image.color = color2;
		}
	}

	protected override void Start()
	{
		base.Start();
		UpdateColor();
	}

	protected override void OnStatChanged(Stat stat)
	{
		// Example: 20 of 100 gives 0.2, which counts as critical when the threshold is above 0.2.
		float num = stat.value / m_StatMax.value;
		isShining = num < CriticalStateScript.critical;
		UpdateColor();
		if (Danger != null)
		{
			Danger(stat.type, isShining);
		}
	}

	private void UpdateColor()
	{
		color = isDead ? deathColor : (isShining ? criticalColor : Actor.GetColor(m_Stat.type));
	}

	private void Death(bool dead)
	{
		isDead = dead;
		UpdateColor();
	}
}
