/*
 * Game tab that binds its four serialized lines to the sound, music, language and outline options
 * owned by OptionsMaster. The options are not created here, so the lines edit the same objects
 * OptionsMaster loaded and applied at startup.
 */
using System.Collections.Generic;
using BrandNewUI;
using UnityEngine;

public class OptionsGameTab : OptionsTab
{
    [SerializeField]
    private PercentOptionLine soundVolumeLine;
    [SerializeField]
    private PercentOptionLine musicVolumeLine;
    [SerializeField]
    private MultichoiceOptionLine languageLine;
    [SerializeField]
    private MultichoiceOptionLine showOutlineLine;

    public override string Name
    {
        get
        {
            return "Options:Head:Game".T();
        }
    }

    public override TabType TabType
    {
        get
        {
            return OptionsWindow.GameTab;
        }
    }

    public override IEnumerable<Option> AllOptions
    {
        get
        {
            // A new list is built on each read, in the same order as Init binds the lines; reading
            // OptionsMaster.Instance creates the master if none exists yet.
            return new List<Option>()
            {
                OptionsMaster.Instance.SoundVolumeOption,
                OptionsMaster.Instance.MusicVolumeOption,
                OptionsMaster.Instance.LocalizationOption,
                OptionsMaster.Instance.OutlineOption
            };
        }
    }

    public override void Init(MappingController controller)
    {
        MappingController = controller;
        soundVolumeLine.Init(OptionsMaster.Instance.SoundVolumeOption);
        musicVolumeLine.Init(OptionsMaster.Instance.MusicVolumeOption);
        languageLine.Init(OptionsMaster.Instance.LocalizationOption);
        showOutlineLine.Init(OptionsMaster.Instance.OutlineOption);
    }


}
