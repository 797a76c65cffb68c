/*
 * Parses an enum member from its name, with one overload falling back to a default and one that
 * throws.
 */
using System;
using UnityEngine;

public static class EnumExtensions
{
    public static T TryParseEnum<T>(
      this string value,
      T defaultValue)
      where T : struct, IConvertible //обрати внимание на констрейнт
    {
        // The struct, IConvertible constraint also admits non-enum types, so this runtime check is
        // needed.
        if (!typeof(T).IsEnum)
            throw new ArgumentException("T must be an enumerated type");

        if (string.IsNullOrEmpty(value))
            return defaultValue;

        // IsDefined with a string matches member names only and is case-sensitive, so "1" or a
        // lowercase name falls through to the error log.
        if (Enum.IsDefined(typeof(T), value))
            return (T)Enum.Parse(typeof(T), value);

        Debug.LogError("Cannot parse enum of type " + typeof(T).ToString());
        return defaultValue;
    }

    public static T TryParseEnum<T>(
    this string value)
    where T : struct, IConvertible //обрати внимание на констрейнт
    {
        if (!typeof(T).IsEnum)
            throw new ArgumentException("T must be an enumerated type");

        if (string.IsNullOrEmpty(value))
            throw new ArgumentNullException("Cannot parse enum of type " + typeof(T));

        if (Enum.IsDefined(typeof(T), value))
            return (T)Enum.Parse(typeof(T), value);

        // An unknown non-empty name also throws ArgumentNullException.
        throw new ArgumentNullException("Cannot parse enum of type " + typeof(T));
    }
}
