/// <summary>
/// Resource contract that reports an extraction factor per attacker UID and throws amounts out in
/// stacks.
/// </summary>
public interface IBaseResource : IObjectModel, IStatHolder
{
	float GetExtractionFactor(KeyValueStorage.UID attackerUid);

	void ThrowInStacks(float amount);
}
