/*
 * Base for options that pick one entry from a fixed list of names, storing the choice as an index
 * in PlayerPrefs under SaveKey. Subclasses supply the names, the key and a native value used when
 * nothing is saved; Apply writes only when the index differs from the last loaded or saved one.
 */
using System;
using UnityEngine;

public abstract class MultichoiceOption : Option
{
    int selectedIndex;
    const string NO_LOC = "[notloc]";

    protected abstract string[] Names { get; }
    protected abstract bool Localize { get; }

    protected abstract string SaveKey { get; }
    public abstract int GetNativeValue();

    protected int lastSavedIndex = -1;

    protected MultichoiceOption() : base()
    {
        Load();
    }

    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            // An unchanged value raises no OnValueChange; wrapping follows, so with two names 2
            // becomes 0 and -1 becomes -1 + 2 = 1, which lets Increase and Decrease cycle through
            // the list.
            if (value == selectedIndex)
                return;

            selectedIndex = value;
            selectedIndex %= Names.Length;
            if (selectedIndex < 0)
            {
                selectedIndex += Names.Length;
            }

            UpdateValue();
        }
    }

    public override void Increase()
    {
        SelectedIndex++;
    }

    public override void Decrease()
    {
        SelectedIndex--;
    }

    public string SelectedName
    {
        get
        {
            // With Localize on, names starting with the NO_LOC marker are shown with the marker
            // removed and skip T(), all others go through T(), and both are upper-cased.
            var name = Names[SelectedIndex];
            if (!Localize)
                return name;

            return (name.StartsWith(NO_LOC)
                    ? name.Replace(NO_LOC, string.Empty)
                    : name.T())
                .ToUpper();
        }
    }

    public override void Apply()
    {
        if (SelectedIndex == lastSavedIndex)
            return;

        PlayerPrefs.SetInt(SaveKey, SelectedIndex);
        PlayerPrefs.Save();
        lastSavedIndex = SelectedIndex;
    }

    public override void Load()
    {
        SelectedIndex = PlayerPrefs.HasKey(SaveKey)
            ? PlayerPrefs.GetInt(SaveKey)
            : GetNativeValue();

        lastSavedIndex = SelectedIndex;
    }
}
