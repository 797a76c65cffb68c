/*
 * Sound volume percentage saved under "Sound" and applied to the global AudioListener volume.
 */
using UnityEngine;

public class SoundVolumeOption : PercentOption
{
    public SoundVolumeOption() : base("Sound")
    {
    }

    public override string Name => "Options:Audio:SoundVolume".T();

    public override float GetNativeValue()
    {
        return AudioListener.volume;
    }

    public override void Apply()
    {
        base.Apply();
        // Set even when base.Apply skipped saving an unchanged value.
        AudioListener.volume = Selected;
    }
}
