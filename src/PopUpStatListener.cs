/*
 * Rewrites the localized, upper-cased stat name and value into a text, then refits the popup
 * background.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpStatListener : StatListener
{
	public Text ListeningText;
	public PopUpUIWindow popupwindowcontroller;

	protected override void OnStatChanged( Stat stat )
	{
		ListeningText.text = Type.ToString().T().ToUpper() + ":  " + GetString();
		popupwindowcontroller.SimpleBGFit();
	}

}
