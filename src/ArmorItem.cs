/// <summary>
/// Plain struct with two string ids and a bool arms flag, which default to null and false.
/// </summary>
public struct ArmorItem
{
	public string id;

	public string backpackId;

	public bool arms;
}
