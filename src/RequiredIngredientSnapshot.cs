/// <summary>
/// Records how many of one item are needed against how many are held, summing CountTotal for that
/// id across every inventory passed in; ToString prints it as current/total, for example "3/5".
/// </summary>
public struct RequiredIngredientSnapshot
{
	public readonly string ItemId;

	public readonly int CurrentCount;

	public readonly int TotalCount;

	public readonly float Progress;

	public RequiredIngredientSnapshot(string itemId, int totalCount, params IInventory[] Inventories)
	{
		ItemId = itemId;
		TotalCount = totalCount;
		int num = 0;
		foreach (IInventory i in Inventories)
		{
			num += i.CountTotal(itemId);
		}
		CurrentCount = num;
		Progress = CurrentCount / TotalCount;
	}

	public override string ToString()
	{
		return $"{CurrentCount}/{TotalCount}";
	}
}
