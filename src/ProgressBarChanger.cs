/*
 * Width-based stat bar. OnStatChanged sets the target fraction to value over max. Each frame,
 * Update eases the shown fraction toward that target and sets the bar's width to that fraction of
 * its starting width.
 */
using UnityEngine;

public class ProgressBarChanger : StatListener
{
	public RectTransform slideTransform;

	public float percent;
	public float currentPercent;

	public bool isPlayer = false;

	private Vector2 sizeDelta = Vector2.zero;

	private float maxWidth;
	private float minWidth;

	protected override void OnStatChanged( Stat stat )
	{
		percent = stat.value / m_StatMax.value;
	}

	protected override void Start()
	{
		if ( slideTransform == null ) slideTransform = GetComponent<RectTransform>();
		sizeDelta = slideTransform.sizeDelta;

		// The width at startup counts as 100 percent.
		maxWidth = sizeDelta.x;

		base.Start();
		currentPercent = m_Stat.value / m_StatMax.value;
	}

	void Update()
	{
		// Each step is four times the remaining gap per second. A gap of 0.5 with deltaTime 0.02
		// moves 0.04, so the bar slows as it nears the target.
		currentPercent = Mathf.MoveTowards( currentPercent, percent, Mathf.Abs( percent - currentPercent ) * Time.deltaTime * 4f );

		sizeDelta.x = maxWidth * currentPercent;
		slideTransform.sizeDelta = sizeDelta;
	}
}
