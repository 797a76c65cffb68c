/*
 * Keeps one shared give-up panel that can be shown with localized labels and a countdown, and
 * hidden again. Create either reactivates the existing instance or builds a new GameObject and
 * keeps it, then makes the panel visible and clickable, fills whichever labels are assigned, and
 * starts a per-frame countdown. Press runs the stored callback and then Close. Close deactivates
 * the object, which stops the countdown through OnDisable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerGiveUpButton : MonoBehaviour
{
	[SerializeField]
	private Text buttonText;

	[SerializeField]
	private Text timerCaption;

	[SerializeField]
	private Text timerValue;

	[SerializeField]
	private Text description;

	[SerializeField]
	private Text daysCountText;

	private CanvasGroup myCanvasGroup;

	static private PlayerGiveUpButton instance;

	private System.Action m_OnClickDelegate = () => { };
	public event System.Action OnClick = () => { };

	public static void Create( float time, System.Action onClickDelegate )
	{
		if ( instance != null )
		{
			instance.gameObject.SetActive( true );
		}
		else
		{
			var go = new GameObject( "PlayerGiveUpButton", typeof( RectTransform ), typeof( CanvasGroup ), typeof( PlayerGiveUpButton ) );
			go.GetComponent<RectTransform>().SetAsFirstSibling();

			instance = go.GetComponent<PlayerGiveUpButton>();
			// The callback is attached only when the instance is first built; later Create calls
			// reuse whatever is already stored.
			instance.m_OnClickDelegate += onClickDelegate;
			instance.myCanvasGroup = instance.GetComponent<CanvasGroup>();
		}
		instance.myCanvasGroup.alpha = 1;
		instance.myCanvasGroup.interactable = instance.myCanvasGroup.blocksRaycasts = true;

		if ( instance.buttonText != null ) instance.buttonText.text = "Interface:giveup".T().ToUpper();

		if ( instance.timerCaption != null ) instance.timerCaption.text = "Interface:TimeLeft".T().ToUpper();
		if ( instance.description != null ) instance.description.text = "Interface:giveupdesc".T();

		instance.StartCoroutine( instance.TimerUpdate( time ) );
	}

	private IEnumerator TimerUpdate( float time )
	{
		if ( instance.timerValue == null ) { yield return null; yield break; }
		while ( time > 0 )
		{
			// Shows the whole seconds left, rounded up: 2.3 shows "3" and 0.4 shows "1". When time
			// reaches zero the loop ends and the last value stays on screen.
			instance.timerValue.text = ( (int)time + 1 ).ToString();

			yield return null;

			time -= Time.deltaTime;
		}
	}

	public static void Close()
	{
		if ( instance == null ) { return; }
		instance.gameObject.SetActive( false );
		instance.myCanvasGroup.alpha = 0;
		instance.myCanvasGroup.interactable = instance.myCanvasGroup.blocksRaycasts = false;
	}

	public void Press()
	{
		Debug.Log( "GiveUp press" );
		this.m_OnClickDelegate();
		Close();
	}

	void OnDisable()
	{
		StopAllCoroutines();
	}
}
