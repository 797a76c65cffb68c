using BrandNewUI;

/// <summary>
/// Holds the options window prefab.
/// </summary>
public class OptionsWindowHolder : PrefabHolder<OptionsWindow>
{
}
