/*
 * Looks up localized text by key and fills placeholders such as [username] with values. Each T
 * overload funnels into the one taking Func values. That overload applies caller overrides first
 * and then the shared default replacers. The optional decorator wraps every inserted value, for
 * example in an orange color tag. The remaining helpers convert values to strings or split on a
 * line marker.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using UnityEngine;

public static class StringExtention
{
    public const string USERNAME_KEY = "[username]";

    private static readonly Dictionary<string, Func<string>> defaultReplacers = new Dictionary<string, Func<string>>();

    public static string ColorOrangeDecorator(this string keyHint)
    {
        // Wraps the text in a rich-text color tag using the color named "orange" from ColorSystem.
        return "<color=#" + ColorUtility.ToHtmlStringRGBA(Singleton<ColorSystem>.GetInstance().GetColor("orange")) + ">" + keyHint + "</color>";
    }

    public static Dictionary<string, string> PlayersCreatureReplacer(this string Name, Player player)
    {
        // An empty or null name yields no replacements, so the placeholders stay in the text as
        // they are.
        if (string.IsNullOrEmpty(Name))
        {
            return new Dictionary<string, string>();
        }
        return new Dictionary<string, string>
        {
            { "[creature_name]", Name },
            { USERNAME_KEY, player.PlayerId.ToNickname() }
        };
    }

    public static string T(this string key, Func<string, string> keyHintDecorator)
    {
        // The cast picks the string-dictionary overload, because a bare null would be ambiguous
        // between the two dictionary overloads.
        return key.T((Dictionary<string, string>)null, keyHintDecorator);
    }

    public static string T(this string key, string replaceKey, string replaceValue)
    {
        return key.T(new Dictionary<string, string>
        {
            { replaceKey, replaceValue }
        }, null);
    }

    public static string T(
      this string key,
      Dictionary<string, string> stringReplacers,
      Func<string, string> keyHintDecorator = null)
    {
        // Each value is wrapped in a lambda, and a null map stays null through ?. so
        // ApplyReplacers skips it.
        return key.T(stringReplacers?.ToDictionary(x => x.Key, x => (Func<string>)(() => x.Value)), keyHintDecorator);
    }

    public static string T(
      this string key,
      Dictionary<string, Func<string>> overrideReplacers = null,
      Func<string, string> keyHintDecorator = null)
    {
        StringBuilder sb = new StringBuilder(LocalizationSystem.GetInstance().GetText(key));
        // Overrides run first, so a placeholder they fill is already gone when the defaults run.
        ApplyReplacers(sb, overrideReplacers, keyHintDecorator);
        ApplyReplacers(sb, defaultReplacers, keyHintDecorator);
        return sb.ToString();
    }

    private static void ApplyReplacers(
      StringBuilder sb,
      Dictionary<string, Func<string>> replacers,
      Func<string, string> keyHintDecorator = null)
    {
        if (replacers == null)
        {
            return;
        }
        foreach (KeyValuePair<string, Func<string>> keyValuePair in replacers)
        {
            // The value function runs even if the key does not occur in the text, and Replace
            // substitutes every occurrence.
            string str = keyValuePair.Value();
            if (keyHintDecorator != null)
            {
                str = keyHintDecorator(str);
            }
            sb.Replace(keyValuePair.Key, str);
        }
    }

    public static void ToChat(this string text)
    {
    }

    public static string S(this string text)
    {
        return text;
    }

    public static string S(this int text)
    {
        return text.ToString();
    }

    /// <summary>
    /// ToString without a culture uses the current culture's number format.
    /// </summary>
    public static string S(this float text)
    {
        return text.ToString();
    }

    public static string S(this double text)
    {
        return text.ToString();
    }

    public static string S(this char text)
    {
        return text.ToString();
    }


    public static string[] Split(this string str, string separator)
    {
        // Splits on the "|enter|" marker and keeps empty entries.
        return str.Split(new string[] { "|enter|" }, StringSplitOptions.None);
    }
}
