/*
 * Opens a fixed web page through Application.OpenURL when Click is invoked.
 */
using UnityEngine;

public class KickstarterButton : MonoBehaviour
{
	public void Click()
	{
		Application.OpenURL("http://campaign.example/");
	}
}
