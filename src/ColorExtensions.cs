/*
 * Formats a color as an eight-digit RRGGBBAA hex string without a leading hash.
 */
using UnityEngine;

public static class ColorExtensions
{
    public static string ToStringRGBA(this Color color)
    {
        return ColorUtility.ToHtmlStringRGBA(color);
    }
}
