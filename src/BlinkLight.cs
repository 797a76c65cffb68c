/*
 * On each perform RPC, starts a coroutine that randomly switches the attached Light on or off and
 * then waits m_Time seconds.
 */
using Transport;
using System.Collections;
using UnityEngine;

public class BlinkLight : UsableCmdRpc
{
	[SerializeField, Range(0, float.PositiveInfinity)]
	private float m_Time = 0.2f;
	private Light m_Light;

	private void Start()
	{
		m_Light = GetComponent<Light>();
	}

	protected override void ReceivePerformRpc(UsablePerformRpc rpc)
	{
		StartCoroutine(Blink());
	}

	private IEnumerator Blink()
	{
		// Integer Random.Range(1, 100) returns 1 to 99, so the values 1 to 50 (50 of the 99) turn
		// the light off.
		if (Random.Range(1, 100) <= 50f)
			m_Light.enabled = false;
		else
			m_Light.enabled = true;
		yield return new WaitForSeconds(m_Time);
	}
}
