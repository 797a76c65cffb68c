using UnityEngine;

/// <summary>
/// The localization table asset (Resources "Localizations/Localization"): one row per text id.
/// </summary>
public class Localization : ScriptableObject
{
    public LocalizationData[] dataArray;
}
