// Stand-in for the Unity engine's Application: paths settable by the start; Quit raises EngineLoop.QuitRequested.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian,
        Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish,
        Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public static string dataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Data");

        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity-standin");

        public static string version { get; set; } = "1.0";

        /// <summary>
        /// This is fixed at false, whereas Unity reports true when running in the editor.
        /// </summary>
        public static bool isEditor => false;

        // The language of the user's culture (Unknown where it has none).
        public static SystemLanguage systemLanguage { get; set; } = LanguageOf(CultureInfo.CurrentUICulture);

        static SystemLanguage LanguageOf(CultureInfo culture)
        {
            // A Chinese culture's English name starts with "Chinese", so this yields Chinese,
            // where Unity reports ChineseSimplified or ChineseTraditional.
            string language = culture.EnglishName.Split(' ')[0];
            return Enum.TryParse(language, out SystemLanguage result) ? result : SystemLanguage.Unknown;
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => EngineLoop.QuitRequested = true;

        // No browser here: the address is only logged.
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
    }
}
