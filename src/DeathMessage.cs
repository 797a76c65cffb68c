/*
 * Death screen panel shown and hidden through its CanvasGroup. A restart press plays a click,
 * ignores further presses, and destroys the panel after buttonDelayTime seconds.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DeathMessage : MonoBehaviour
{
	private void Awake()
	{
		this.myCanvasGroup = base.GetComponent<CanvasGroup>();
	}

	private void Start()
	{
	}

	private IEnumerator ShowRestartButton()
	{
		yield return new WaitForSeconds(1f);
		this.RestartButtonObject.SetActive(true);
		yield break;
	}

	public void RestartButton()
	{
		// The flag is never cleared, so only the first press starts the delayed destroy.
		if (this.buttonPressed)
		{
			return;
		}
		this.buttonPressed = true;
		BackgroundSound.instance.PlaySound("MouseClick", 0f);
		base.StartCoroutine(this.RestartButtonDelay());
	}

	private IEnumerator RestartButtonDelay()
	{
		yield return new WaitForSeconds(this.buttonDelayTime);
		UnityEngine.Object.Destroy(base.gameObject);
		yield break;
	}

	/// <summary>
	/// Zero alpha alone would leave the panel catching clicks, so interaction and raycast blocking
	/// are turned off together with it.
	/// </summary>
	public void Hide()
	{
		this.myCanvasGroup.alpha = 0f;
		this.myCanvasGroup.interactable = (this.myCanvasGroup.blocksRaycasts = false);
	}

	public void Show()
	{
		this.myCanvasGroup.alpha = 1f;
		this.myCanvasGroup.interactable = (this.myCanvasGroup.blocksRaycasts = true);
	}

	public RectTransform labelRect;

	public RectTransform daysCountRect;

	public Text labelText;

	public Text daysCountText;

	public Text restartDescText;

	public Text restartText;

	private CanvasGroup myCanvasGroup;

	[SerializeField]
	private GameObject RestartButtonObject;

	[SerializeField]
	private float buttonDelayTime;

	private bool buttonPressed;

	private const float showRestartButtonDelay = 1f;
}
