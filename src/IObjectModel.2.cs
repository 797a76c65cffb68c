using NetObjects;
using UnityEngine;

/// <summary>
/// Declares lowercase name, transform and GetComponent, so a MonoBehaviour implements them
/// implicitly.
/// </summary>
public interface IObjectModel : IStatHolder, INetBahaviour
{
	Sound Sound { get; }

	Vector3 Position { get; }

	string name { get; }

	Transform transform { get; }

	Stat Health { get; }

	Stat HealthMax { get; }

	KeyValueStorage.UID uid { get; }

	string id { get; }

	bool HasAuthority { get; }

	bool Dead { get; }

	bool Attackable { get; }

	bool CanReceiveCriticalHit { get; }

	T GetComponent<T>();

	bool IsLayer(string layerName);

	void CmdPlaySound(SoundType soundType);

	void Remove();

	void CommandDie();

	void CmdGetHit(KeyValueStorage.UID attacker, Vector3 point, float damage, bool isCrit);

	/// <summary>
	/// Defaults are applyEffects true, strong false and initiateOwnEffect true.
	/// </summary>
	void Hit(IObjectModel reciever, Vector3 point, bool applyEffects = true, bool strong = false, bool initiateOwnEffect = true);

	bool HitMissed { get; }
}
