/*
 * An inspector property attribute carrying an optional enum name, left null by the parameterless
 * constructor.
 */
using UnityEngine;


public class EnumFlagAttribute : PropertyAttribute
{
    public readonly string enumName;

    public EnumFlagAttribute()
    {
    }

    public EnumFlagAttribute(string name)
    {
        enumName = name;
    }
}
