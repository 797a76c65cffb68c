/*
 * Holds the single set of game options, kept alive across scene loads. The first read of Instance
 * creates a host GameObject if none exists; Awake then builds the audio, language, outline and
 * video options and runs Load then Apply on each, so saved values reach the engine at startup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OptionsMaster : MonoBehaviour
{
    static OptionsMaster instance;

    public static OptionsMaster Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("OptionsMaster (auto-created)");
                // AddComponent runs Awake immediately on the new active object, and Awake also
                // assigns instance.
                instance = go.AddComponent<OptionsMaster>();
            }
            return instance;
        }
        private set { instance = value; }
    }

    public PercentOption SoundVolumeOption { get; private set; }
    
    public PercentOption MusicVolumeOption { get; private set; }

    public MultichoiceOption LocalizationOption { get; private set; }
    public MultichoiceOption OutlineOption { get; private set; }

    List<MultichoiceOption> videoOptions;

    public IEnumerable<MultichoiceOption> VideoOptions => videoOptions;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);

        instance = this;

        SoundVolumeOption = new SoundVolumeOption();
        MusicVolumeOption = new MusicVolumeOption();
        LocalizationOption = new LocalizationOption();
        OutlineOption = new OutlineOption();

        // This order is the order of lines in the video tab and of Apply at startup, so the
        // resolution is set before the window mode.
        videoOptions = new List<MultichoiceOption>()
        {
            new VSyncOption(),
            new FPSLockOption(),
            new ScreenResolutionOption(),
            new WindowModeOption(),
            new GraphicsQualityOption()
        };

        var allOptions = new List<Option>()
        {
            SoundVolumeOption,
            MusicVolumeOption,
            LocalizationOption,
            OutlineOption
        };

        allOptions.AddRange(videoOptions.Cast<Option>());

        // Apply after Load usually saves nothing, since the last saved value already matches, but
        // overrides such as SoundVolumeOption's still set the engine value.
        foreach (var item in allOptions)
        {
            item.Load();
            item.Apply();
        }
    }
}
