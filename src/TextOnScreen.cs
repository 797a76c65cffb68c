/*
 * Fades a list of localized texts in and out one after another, then destroys its object. After
 * startDelay, each text rises from transparent to maxAlpha, stays for showAfterVisibleTime and
 * fades back to zero. The next text follows after waitAfterDisapear.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class TextOnScreen : MonoBehaviour
{
	public float startDelay = 2;
	public float showAfterVisibleTime = 2;
	public float waitAfterDisapear = 2;

	public float maxAlpha = 0.6f;
	public float alphaChangeSpeed = 1f;

    public List<string> textIDs = new List<string>();

	Text textComponent;

	void Awake ()
	{
		// Alpha starts at zero so nothing shows before the first fade.
		textComponent = GetComponentInChildren<Text>();
		Color textColor = textComponent.color;
		textColor.a = 0;
		textComponent.color = textColor;
	}

	void Start()
	{
		if(textComponent != null && textIDs.Count > 0)
			StartCoroutine(StartShowText());      
	}

	IEnumerator StartShowText()
	{
		yield return new WaitForSeconds(startDelay);
		StartCoroutine(ShowText(0));
	}

	IEnumerator ShowText(int index)
	{
        string text = LocalizationSystem.GetInstance().GetText(textIDs[index]);
		textComponent.text = text;

		Color textColor = textComponent.color;
		// Clamping lands alpha exactly on maxAlpha, which ends the loop; at speed 1 and maxAlpha
		// 0.6 the fade takes about 0.6 seconds.
		while (textColor.a != maxAlpha)
		{
			textColor.a = Mathf.Clamp(textColor.a + alphaChangeSpeed * Time.deltaTime, 0, maxAlpha);
			textComponent.color = textColor;
			yield return new WaitForEndOfFrame();
		}

        yield return new WaitForSeconds(showAfterVisibleTime);  

		while (textColor.a != 0)
		{
			textColor.a = Mathf.Clamp(textColor.a - alphaChangeSpeed * Time.deltaTime, 0, maxAlpha);
			textComponent.color = textColor;
			yield return new WaitForEndOfFrame();
		}

		if (textIDs.Count > index + 1)
		{
			yield return new WaitForSeconds(waitAfterDisapear);
			// The next text runs as a nested coroutine that this one waits on.
			yield return StartCoroutine(ShowText(index + 1));
		}
		else
		{
			EndOfShowText();
		}
	}

	void EndOfShowText()
	{
        Destroy(gameObject);
    }
}
