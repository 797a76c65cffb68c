/// <summary>
/// Network wrapper that attaches the flashlight charge component to an item.
/// </summary>
public class FlashlightItem : ItemComponentWrapper<FlashlightItemComponent>
{
}
