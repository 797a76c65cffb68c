/*
 * Holds the active language's string table and answers text lookups by id. A single instance is
 * created on the first GetInstance call. Its constructor takes the language index saved under the
 * langID player pref, or else detects one from the Steam UI language or the system language, and
 * then fills the table. ChangeLanguage saves a new index, refills the table and raises
 * LanguageChangedEvent so listeners reapply their texts.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

internal class LocalizationSystem
{
    /// <summary>
    /// This order defines langI values, which the saved pref, LocalizationOption's Names and the
    /// numbers in DetectLanguage all use. Each name also selects a column in Parse.
    /// </summary>
    public enum Languages
    {
        English,
        French,
        German,
        PortBraz,
        Chinese,
        Korean,
        Russian,
        Japanese,
        MexSpanish,
        Polish,
        Turkish
    }
    public delegate void LanguageChangedDelegate();
    public event LanguageChangedDelegate LanguageChangedEvent;
    private static LocalizationSystem instance;
    private Dictionary<string, string> texts;
    /// <summary>
    /// Index into Languages of the active language, set by the constructor, DetectLanguage or
    /// ChangeLanguage.
    /// </summary>
    public int langI;
    private const string pathFile = "Localizations/Localization";
    private const string defaultLangId = "English";

    private SimpleDebugLogLimiter m_LogLimiter = new SimpleDebugLogLimiter();

    public LocalizationSystem()
    {
        string text = "English";
        if (PlayerPrefs.HasKey("langID"))
        {
            langI = PlayerPrefs.GetInt("langID");
            // The saved int becomes an enum name for Parse, e.g. 6 gives "Russian". A value with
            // no enum member becomes its digits, matches no column and leaves the table empty.
            text = ((Languages)langI).ToString();
        }
        else
        {
            // A detected language is not written to the pref; only ChangeLanguage saves one.
            text = DetectLanguage();
        }
        Parse(text);
    }

    public static LocalizationSystem GetInstance()
    {
        if (instance == null)
        {
            return instance = new LocalizationSystem();
        }
        return instance;
    }

    public void ChangeLanguage(int langCode)
    {
        // Choosing the active language again neither reloads the table nor raises the event.
        if (langCode == langI)
        {
            return;
        }
        // langCode goes through the same enum-name lookup as the saved pref, with no range check
        // of its own.
        PlayerPrefs.SetInt("langID", langCode);
        langI = langCode;
        Parse(((Languages)langCode).ToString());
        if (LanguageChangedEvent != null)
        {
            LanguageChangedEvent();
        }
    }

    private string DetectLanguage()
    {
        string text = "English";
        // Steam's UI language wins whenever SteamAPI.Init succeeds; the system language is used
        // only when it fails.
        if (SteamAPI.Init())
        {
            switch (SteamUtils.GetSteamUILanguage())
            {
                case "english":
                    langI = 0;
                    text = "English";
                    break;
                case "russian":
                    langI = 6;
                    text = "Russian";
                    break;
                case "japanese":
                    langI = 7;
                    text = "Japanese";
                    break;
                case "koreana":
                    langI = 5;
                    text = "Korean";
                    break;
                case "french":
                    langI = 1;
                    text = "French";
                    break;
                case "german":
                    langI = 2;
                    text = "German";
                    break;
                // Simplified and traditional Chinese both map to the single Chinese table at index
                // 4, as the two Portuguese variants share PortBraz.
                case "schinese":
                    langI = 4;
                    text = "Chinese";
                    break;
                case "tchinese":
                    langI = 4;
                    text = "Chinese";
                    break;
                case "brazilian":
                    langI = 3;
                    text = "PortBraz";
                    break;
                case "portuguese":
                    langI = 3;
                    text = "PortBraz";
                    break;
                case "polish":
                    langI = 9;
                    text = "Polish";
                    break;
                case "spanish":
                    langI = 8;
                    text = "MexSpanish";
                    break;
                // Unlisted Steam languages, Turkish among them, fall back to English.
                default:
                    langI = 0;
                    text = "English";
                    break;
            }
            return text;
        }
        // Without Steam, only five system languages are recognised, and every other one gives
        // English.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Russian:
                langI = 6;
                text = SystemLanguage.Russian.ToString();
                break;
            case SystemLanguage.Japanese:
                langI = 7;
                // For these cases the system language's enum name equals the Languages name that
                // Parse matches.
                text = Application.systemLanguage.ToString();
                break;
            case SystemLanguage.Korean:
                langI = 5;
                text = Application.systemLanguage.ToString();
                break;
            case SystemLanguage.French:
                langI = 1;
                text = Application.systemLanguage.ToString();
                break;
            case SystemLanguage.German:
                langI = 2;
                text = Application.systemLanguage.ToString();
                break;
            default:
                langI = 0;
                text = SystemLanguage.English.ToString();
                break;
        }
        return text;
    }

    private void Parse(string langId)
    {
        texts = null;
        texts = new Dictionary<string, string>();
        // Loads the Localization asset on every call and keeps, for each entry, only the column
        // named by langId, with literal backslash-n sequences turned into real line breaks.
        foreach (LocalizationData data in Resources.Load<Localization>(pathFile).dataArray)
        {
            switch (langId)
            {
                case defaultLangId:
                    // Assigning by index means a repeated id keeps the later entry's text.
                    texts[data.Id] = data.English.Replace("\\n", "\n");
                    break;
                case "Russian":
                    texts[data.Id] = data.Russian.Replace("\\n", "\n");
                    break;
                case "Japanese":
                    texts[data.Id] = data.Japanese.Replace("\\n", "\n");
                    break;
                case "Korean":
                    texts[data.Id] = data.Korean.Replace("\\n", "\n");
                    break;
                case "French":
                    texts[data.Id] = data.French.Replace("\\n", "\n");
                    break;
                case "German":
                    texts[data.Id] = data.German.Replace("\\n", "\n");
                    break;
                case "Chinese":
                    texts[data.Id] = data.Chinese.Replace("\\n", "\n");
                    break;
                case "PortBraz":
                    texts[data.Id] = data.Portuguese.Replace("\\n", "\n");
                    break;
                case "Polish":
                    texts[data.Id] = data.Polish.Replace("\\n", "\n");
                    break;
                case "MexSpanish":
                    texts[data.Id] = data.Spanish.Replace("\\n", "\n");
                    break;
                case "Turkish":
                    texts[data.Id] = data.Turkish.Replace("\\n", "\n");
                    break;
            }
        }
    }

    public string GetText(string ID)
    {
        // A missing id is logged through the limiter and the id itself is returned, so the UI
        // shows the key instead of failing.
        if (!texts.ContainsKey(ID))
        {
            m_LogLimiter.LogError($"Cannot find localization of {ID}");
            return ID;
        }
        return texts[ID];
    }
}
