/*
 * Base for volume-style options holding a 0..1 value stored as a float under a given PlayerPrefs
 * key, stepped by 0.1 and defaulting to 1 when nothing is saved.
 */
using UnityEngine;

public abstract class PercentOption : Option
{
    private readonly string saveKey;

    /// <summary>
    /// Значение в диапазоне от 0..1
    /// </summary>
    float selected;
    private const float STEP = 0.1f; 

    public PercentOption(string saveKey)
    {
        this.saveKey = saveKey;
        Load();
    }

    /// <summary>
    /// Значение в диапазоне от 0..1
    /// </summary>
    public float Selected
    {
        get => selected;
        set
        {
            // Clamping before the equality check means stepping past an end raises no event: 0.95
            // + 0.1 clamps to 1, then 1 + 0.1 stays 1 and returns early.
            value = Mathf.Clamp01(value);

            if (value == selected)
                return;

            selected = value;
            UpdateValue();
        }
    }

    public override void Increase()
    {
        Selected += STEP;
    }

    public override void Decrease()
    {
        Selected -= STEP;
    }

    public abstract float GetNativeValue();

    float lastSaved = -1;

    public override void Apply()
    {
        // Saves only when the value differs from the last loaded or saved one; subclasses apply
        // the value afterwards regardless.
        if (Selected == lastSaved)
            return;

        PlayerPrefs.SetFloat(saveKey, selected);
        PlayerPrefs.Save();
        lastSaved = Selected;
    }

    public override void Load()
    {
        Selected = PlayerPrefs.HasKey(saveKey)
            ? PlayerPrefs.GetFloat(saveKey)
            : 1;

        lastSaved = Selected;
    }
}
