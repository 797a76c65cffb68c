/*
 * Movement control contract with move, sprint, rotation and attack flags, stun start and end
 * calls, and a named float setter.
 */
using UnityEngine;

public interface IControl
{
	bool CanMove { get; }

	bool IsRotationBlocked { get; }

	bool IsSprint { get; }

	void SetActive(bool active);

	void AuthStun();

	void AuthStunOver();

	bool CanAttack { get; }

	float AuthMove(Vector3 direction, float intensity);

	void TryEndAttackState();

	void TrySetFloat(string param, float value);
}
