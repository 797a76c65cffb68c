/// <summary>
/// Item model bound to ItemModelData, adding nothing of its own.
/// </summary>
public class ItemModel : ItemModel<ItemModelData>
{
}
