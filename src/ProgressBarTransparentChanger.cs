/*
 * Progress bar that appears when its stat changes and fades out after showTime. Each change
 * restarts a timer that sets show to true and then false. Each change to show restarts a fade that
 * moves every child image's alpha toward 1 or 0. While the bar is hidden, its images and
 * disablingScripts are switched off.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarTransparentChanger : ProgressBarChanger
{
	public float showTime = 1;

	public MonoBehaviour[] disablingScripts;

	public float alphaSpeed = 1;

	/// <summary>
	/// Setting show restarts the fade from the current alpha, so a reversal continues smoothly.
	/// </summary>
	public bool show { get { return mShow; } set { mShow = value; StopCoroutine( "AlphaChanger" ); StartCoroutine( "AlphaChanger" ); } }

	private Image[] images;

	bool mShow;

	protected override void Start()
	{
		base.Start();
		images = GetComponentsInChildren<Image>();
		SetActive( false );
	}

	protected override void OnStatChanged( Stat stat )
	{
		// Changes that arrive while the object is inactive are ignored, including the new target
		// fraction.
		if ( gameObject.activeSelf )
		{
			base.OnStatChanged( stat );
			// Restarting the timer means a burst of changes keeps the bar visible until showTime
			// after the last one.
			StopCoroutine( "ShowTimer" );
			StartCoroutine( "ShowTimer" );
		}
	}

	IEnumerator ShowTimer()
	{
		show = true;
		yield return new WaitForSeconds( showTime );
		show = false;
	}

	IEnumerator AlphaChanger()
	{
		if ( images.Length == 0 ) yield break;
		if ( show ) SetActive( true );

		// The first image's alpha is the starting point for all images.
		float alpha = images[0].color.a;

		do
		{
			// Clamp01 makes alpha reach exactly 1 or 0, so the loop can end. With alphaSpeed 1, a
			// full fade takes about one second.
			alpha = Mathf.Clamp01( alpha + (show ? 1 : -1) * alphaSpeed * Time.deltaTime );
			Color currentColor;
			foreach ( var image in images )
			{
				currentColor = image.color;
				currentColor.a = alpha;
				image.color = currentColor;
			}
			yield return new WaitForEndOfFrame();

		} while ( show ? alpha != 1 : alpha != 0 );

		if ( !show ) SetActive( false );
	}

	private void SetActive( bool active )
	{
		foreach ( var image in images ) image.gameObject.SetActive( active );
		foreach ( var script in disablingScripts ) script.enabled = active;
	}
}
