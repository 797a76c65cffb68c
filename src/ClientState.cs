/// <summary>
/// Client state, where Inactive is zero and the default, and Active is one.
/// </summary>
public enum ClientState
{
	Inactive,
	Active
}
