/*
 * Video tab that spawns one MultichoiceOptionLine per OptionsMaster video option under its own
 * transform, in OptionsMaster's order.
 */
using System.Collections.Generic;
using System.Linq;
using BrandNewUI;
using UnityEngine;

public class OptionsVideoTab : OptionsTab
{
    [SerializeField]
    private MultichoiceOptionLine linePrefab;

    public override string Name
    {
        get
        {
            return "Options:Head:Video".T();
        }
    }

    public override TabType TabType
    {
        get
        {
            return OptionsWindow.VideoTab;
        }
    }

    /// <summary>
    /// Casts the shared video options, so the window's apply and reset act on the same instances
    /// the lines edit.
    /// </summary>
    public override IEnumerable<Option> AllOptions =>
        OptionsMaster.Instance.VideoOptions.Cast<Option>();

    public override void Init(MappingController controller)
    {
        MappingController = controller;
        foreach (var option in OptionsMaster.Instance.VideoOptions)
        {
            InstantiateLine(option);
        }
    }

    void InstantiateLine(MultichoiceOption option)
    {
        var line = Instantiate(linePrefab, transform);
        line.Init(option);
    }
}
