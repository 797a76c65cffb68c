/*
 * Stores the weather controller's state for the network: the chance value, the current weather,
 * and the blizzard timing values. The NetDataAuto base does the actual reading and writing through
 * the wrapper list, where each wrapper pairs a setter, a getter and a field name.
 */
using KeyValueStorage;
using NetObjects;
using Transport;
using System.Collections.Generic;
using UnityEngine;

public sealed class WeatherControllerData : NetDataAuto
{
	public override NetDataType DataType
	{
		get { return NetDataType.WeatherController; }
	}

    #pragma warning disable CS0649 // Campo nunca atribuído, o seu valor predefinido é sempre levado
    public float Chance;
    public WeatherState CurrentWeather;
    public int LastBlizzardCheck;
    public int LastBlizzardStart;
    public int LastBlizzardDuration;
    #pragma warning restore CS0649

    /// <summary>
    /// Built once for each instance in the constructor and returned unchanged from GetWrappers.
    /// </summary>
    private readonly List<IWrapper> m_Wrappers;

    protected override List<IWrapper> GetWrappers()
    {
        return m_Wrappers;
    }

    public WeatherControllerData()
    {
        // The wrappers are listed in the order the base receives them; CurrentWeather is stored as
        // a byte, so WeatherState values must fit in 0 to 255.
        m_Wrappers = new List<IWrapper>
        {
            new FloatWrapper(v => Chance = v, () => Chance, "Chance"),
            new ByteWrapper(w => CurrentWeather = (WeatherState)w, () => (byte)CurrentWeather, "CurrentWeather"),
            new IntWrapper(v => LastBlizzardCheck = v, () => LastBlizzardCheck, "LastBlizzardCheck"),
            new IntWrapper(v => LastBlizzardStart = v, () => LastBlizzardStart, "LastBlizzardStart"),
            new IntWrapper(v => LastBlizzardDuration = v, () => LastBlizzardDuration, "LastBlizzardDuration"),
        };
    }
}
