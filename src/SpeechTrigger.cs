/*
 * When a living player with authority enters, asks their mind system to speak the configured line,
 * then disables this collider.
 */
using UnityEngine;

public class SpeechTrigger : MonoBehaviour
{
	public string m_SpeechID;

	private void OnTriggerEnter(Collider p_Other)
	{
		if (m_SpeechID == null)
		{
			return;
		}

		var other = p_Other.GetComponent<Player>();
		if (other == null || other.Dead || !other.HasAuthority)
		{
			return;
		}

		other.MindSystem.Speech(m_SpeechID);

		GetComponent<Collider>().enabled = false;
	}
}
