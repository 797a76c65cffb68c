/// <summary>
/// Three lock states: Unlocked by default, Locked, and TargetChanged.
/// </summary>
public enum LockState
{
	Unlocked,
	Locked,
	TargetChanged
}
