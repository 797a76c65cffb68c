/// <summary>
/// Three completion states in order: Inactive as default, then Active, then Completed.
/// </summary>
public enum CompletionState
{
	Inactive,
	Active,
	Completed
}
