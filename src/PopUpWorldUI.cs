/*
 * One-shot floating label that shows text and an optional icon from resSprites, drifts upward
 * while fading, and destroys itself after the given time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PopUpWorldUI : MonoBehaviour
{
	public Sprite[] resSprites;

	public RectTransform animatedRect;
	public Text myText;
	public Image myIcon;
	private CanvasGroup myCanvasGroup = null;

	public float Alpha
	{
		get { return myCanvasGroup.alpha; }
		set { myCanvasGroup.alpha = value; }
	}

	void Awake()
	{
		myCanvasGroup = GetComponent<CanvasGroup>();
	}

	public void SetText( string _text, int _res )
	{
		myText.text = _text;
		// -1 means no icon. Any other value is an index into resSprites.
		if ( _res != -1 )
		{
			myIcon.sprite = resSprites[_res];
			myIcon.gameObject.SetActive( true );
		}
		else
		{
			if ( myIcon.gameObject.activeSelf ) { myIcon.gameObject.SetActive( false ); }
		}
	}

	public void Animate( float time )
	{
		// A coroutine can't start on an inactive object, so otherwise no animation runs and the
		// object is not destroyed.
		if ( enabled && gameObject.activeInHierarchy )
			StartCoroutine( Animation( time ) );
	}

	private IEnumerator Animation( float timeToLive )
	{
		float time = 0;
		while ( time < timeToLive )
		{
			animatedRect.anchoredPosition = Vector2.Lerp( animatedRect.anchoredPosition,
				animatedRect.anchoredPosition + Vector2.up * 10, time / (timeToLive * 1.75f) );
			time += Time.deltaTime;
			myCanvasGroup.alpha = Mathf.Lerp( myCanvasGroup.alpha, 0, time / (timeToLive * 1.75f) );
			yield return new WaitForEndOfFrame();
		}
		Destroy( gameObject );
	}
}
