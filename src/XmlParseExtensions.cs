/*
 * Reads typed values from XML attributes. A missing attribute gives a default, and text that fails
 * to parse logs an error instead of throwing.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

public static class XmlParseExtensions {
    public static bool TryParseBoolAttribute(this XmlAttribute attribute) {
        if (attribute == null) {
            return false;
        }
        bool result = false;
        // bool.TryParse ignores case, so "True" and "false" are accepted, and on failure result
        // stays false.
        if (!bool.TryParse(attribute.Value, out result)) {
            Debug.LogError("Cannot parse bool attribute: " + attribute.Name);
        }
        return result;
    }

    /// <summary>
    /// Uses the invariant culture, so a decimal point is expected regardless of the machine
    /// locale.
    /// </summary>
    public static float TryParseFloatAttribute(this XmlAttribute attribute) {
        if (attribute == null) {
            return 0f;
        }
        float result = 0f;
        // AllowThousands with the invariant culture reads "1,234.5" as 1234.5.
        if (float.TryParse(attribute.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result)) {
            return result;
        }
        Debug.LogError("Cannot parse float attribute: " + attribute.Name);
        return 0f;
    }

    public static ushort TryParseUshortAttribute(this XmlAttribute attribute, ushort defaultValue = 0) {
        // The cast wraps out-of-range ints, so 70000 gives 4464 and -1 gives 65535.
        return (ushort)TryParseIntAttribute(attribute, defaultValue);
    }

    public static int TryParseIntAttribute(this XmlAttribute attribute, int defaultValue = 0) {
        if (attribute == null) {
            return defaultValue;
        }
        int result = 0;
        if (int.TryParse(attribute.Value, out result)) {
            return result;
        }
        Debug.LogError("Cannot parse int attribute: " + attribute.Name);
        return defaultValue;
    }

    public static T TryParseEnum<T>(this XmlAttribute attribute, T defaultValue) where T : struct, System.IConvertible {
        var enumValue = attribute.Value.TryParseEnum<T>(defaultValue);
        // The warning fires whenever the result equals defaultValue, including when the attribute
        // names that value on purpose.
        if (enumValue.Equals(defaultValue)) {
            Debug.LogWarning("Probably we couldn't parse the attribute: " + attribute.Name);
        }
        return enumValue;
    }
}
