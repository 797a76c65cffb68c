/*
 * Shakes the object by nudging its local rotation around X or Z. Shake first calls Stop, so only
 * one shake coroutine runs through the stored handle. Each of shakeCount rounds picks an axis at
 * random, then applies two positive and two negative half-steps of 0.6 degrees, each followed by a
 * wait of half oneShakeTime. A finished round therefore returns to its starting rotation. Stop
 * cancels mid-round without undoing the steps, so the rotation can stay up to 1.2 degrees off.
 */
using UnityEngine;
using System.Collections;

public class Shaker : MonoBehaviour
{
	/// <summary>
	/// One round waits four times oneShakeTime / 2. With the defaults, that is 0.04 s per round and
	/// at least 0.08 s for 2 rounds.
	/// </summary>
	[SerializeField] private float oneShakeTime = 0.02f;
	[SerializeField] private int shakeCount = 2;

	/// <summary>
	/// Each SetTransform step applies half of this vector, 0.6 degrees.
	/// </summary>
	private Vector3 moveX = new Vector3(1.2f, 0.0f, 0.0f);
	private Vector3 moveZ = new Vector3( 0.0f, 0.0f, 1.2f );

	private Coroutine m_ShakeCoroutine;
	
	public void Stop()
	{
		if( m_ShakeCoroutine != null )
		{
			StopCoroutine( m_ShakeCoroutine );
			m_ShakeCoroutine = null;
		}
	}
	
	public void Shake()
	{
		Stop();
		m_ShakeCoroutine = StartCoroutine( ShakeCoroutine() );
	}

	private IEnumerator ShakeCoroutine()
	{
		for( int i = 0; i < shakeCount; ++i )
		{
			// The integer Range excludes its upper bound, so this yields 0 or 1: a 50/50 choice of
			// X or Z.
			if( UnityEngine.Random.Range( 0, 2 ) == 0 )
			{
				SetTransform( true, true, 0.0f );
				yield return new WaitForSeconds( oneShakeTime / 2 );
				SetTransform( true, true, 0.0f );
				yield return new WaitForSeconds( oneShakeTime / 2 );
				SetTransform( true, false, 0.0f );
				yield return new WaitForSeconds( oneShakeTime / 2 );
				SetTransform( true, false, 0.0f );
				yield return new WaitForSeconds( oneShakeTime / 2 );
			}
			else
			{
				SetTransform( false, true, 0.0f );
				yield return new WaitForSeconds( oneShakeTime / 2 );
				SetTransform( false, true, 0.0f );
				yield return new WaitForSeconds( oneShakeTime / 2 );
				SetTransform( false, false, 0.0f );
				yield return new WaitForSeconds( oneShakeTime / 2 );
				SetTransform( false, false, 0.0f );
				yield return new WaitForSeconds( oneShakeTime / 2 );
			}
		}
	}

	private void SetTransform( bool _isX, bool _isPlus, float _posFix )
	{
		if( _isX )
		{
			if( _isPlus )
			{
				// Each step adds to the current Euler angles, so a shake started after an
				// interrupted one oscillates around the offset pose.
				transform.localRotation = Quaternion.Euler( transform.localRotation.eulerAngles + moveX / 2 );
			}
			else
			{
				transform.localRotation = Quaternion.Euler( transform.localRotation.eulerAngles - moveX / 2 );
			}
		}
		else
		{
			if( _isPlus )
			{
				transform.localRotation = Quaternion.Euler( transform.localRotation.eulerAngles + moveZ / 2 );
			}
			else
			{
				transform.localRotation = Quaternion.Euler( transform.localRotation.eulerAngles - moveZ / 2 );
			}
		}
	}
}
