using System;

/// <summary>
/// One row of the localization table: a text id and its text in each language.
/// </summary>
[Serializable]
public class LocalizationData
{
    public string Id;
    public string English;
    public string Russian;
    public string Japanese;
    public string Korean;
    public string French;
    public string German;
    public string Chinese;
    public string Portuguese;
    public string Polish;
    public string Spanish;
    public string Turkish;
}
