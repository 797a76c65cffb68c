/// <summary>
/// Exposes ActivatableItemComponent through the generic ItemComponentWrapper base and adds no
/// members of its own.
/// </summary>
public class ActivatableItem : ItemComponentWrapper<ActivatableItemComponent>
{
}
