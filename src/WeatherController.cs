/*
 * Runs a networked two-state weather cycle, clear and blizzard, on the authority side, and reports
 * state changes to local listeners. An outside caller feeds UpdateWeather the global in-game hour.
 * While the weather is clear, a chance roll happens once per try period, the chance rises after
 * each miss, and a hit starts a blizzard whose length is drawn from a Gaussian distribution. Each
 * state change broadcasts an add-effect or remove-effect command to players. After serialization
 * or deserialization, WeatherChanged fires if the replicated state differs from the last state
 * seen.
 */
using System;
using UnityEngine;
using NetObjects;
using Transport;
using Random = System.Random;

public class WeatherController : NetBehaviour<WeatherControllerData>
{
    [SerializeField] private GameObject winterStorm;
    [SerializeField] private GameObject snow;
    [SerializeField] private float defaultWindValue;
    [SerializeField] private float stormWindValue;
    [SerializeField] private float globalFogDefault = 479;
    [SerializeField] private float globalFogStorm = 413;
    /// <summary>
    /// Bounds for blizzard length in in-game hours; drawn values cluster at their midpoint.
    /// </summary>
    [SerializeField] private int weatherDurationMax = 20;
    [SerializeField] private int weatherDurationMin = 10;
    [SerializeField] private int changeWeatherTriesPeriod = 40;
    /// <summary>
    /// Copied into Data.Chance at creation and again each time a blizzard starts.
    /// </summary>
    [SerializeField, Obsolete("Use only for create initial data")] private float chance = 0.04f;
    public int ChangeWeatherFrequency = 2;
    [SerializeField] private GameObject m_Fx;

    const int BlizzardDurationCoefficient = 4;
    /// <summary>
    /// Effect id sent in both the add and remove commands.
    /// </summary>
    public const string blizzardEffectId = "Blizzard";

    [SerializeField]
    private float multiplier=1;

    public WeatherState CurrentWeather
    {
        get { return Data.CurrentWeather; }
    }

    /// <summary>
    /// Starts with an empty handler, so Invoke needs no null check.
    /// </summary>
    public event Action<WeatherState> WeatherChanged = a => { };

    /// <summary>
    /// Seeds fresh replicated data: clear weather, no previous blizzard, and the configured
    /// starting chance.
    /// </summary>
    public override void CreateInitialData()
    {
        base.CreateInitialData();
        Data.Chance = chance;
        Data.LastBlizzardStart = 0;
        Data.LastBlizzardDuration = 0;
        Data.CurrentWeather = WeatherState.Clear;
    }

    /// <summary>
    /// Last state reported to listeners. It starts at the enum's default value, so a first state
    /// equal to that default raises no event.
    /// </summary>
    WeatherState m_LocalLastWeatherState;
    
    protected override void PostSerialize()
    {
        base.PostSerialize();
        UpdateEvents();
    }

    protected override void PostDeserialize()
    {
        base.PostDeserialize();
        UpdateEvents();
    }

    void UpdateEvents()
    {
        if (CurrentWeather != m_LocalLastWeatherState)
        {
            m_LocalLastWeatherState = CurrentWeather;
            // An exception from a listener is logged instead of escaping the serialization hooks.
            try{
                WeatherChanged.Invoke(CurrentWeather);
            }catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    private void AuthChangeState(WeatherState state)
    {        
        // Does nothing for an unchanged state or on a non-authority instance, so commands are
        // never broadcast twice for one change.
        if (Data.CurrentWeather == state || !HasAuthority) return;
        Data.CurrentWeather = state;
        switch (state)
        {
            case WeatherState.Clear:
                Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd<ActorRemoveEffectCmd>(new ActorRemoveEffectCmd { EffectId = blizzardEffectId });
                break;
            case WeatherState.Blizzard:
                Locator.ObjectCreator.DirectorReplica.BroadcastPlayerCmd<ActorAddEffectCmd>(new ActorAddEffectCmd { EffectId = blizzardEffectId });                
                break;
        }
        SetDirty("ChangeState");
    }

    public void UpdateWeather(int inGameHourGlobal)
    {
        // Only the authority advances the weather; other instances just receive the replicated
        // state.
        if (!HasAuthority) return;       
        
        if (Data.CurrentWeather == WeatherState.Blizzard)
        {
            // The blizzard ends once start plus duration is reached; for example, start 100 with
            // duration 15 clears at hour 115.
            if ((Data.LastBlizzardDuration + Data.LastBlizzardStart) <= inGameHourGlobal)
            {
                AuthChangeState(WeatherState.Clear);
            }            
            // Because the check time tracks the hour through the blizzard, the first roll
            // afterward waits a full try period from its end.
            Data.LastBlizzardCheck = inGameHourGlobal;

        }
        else if (Data.CurrentWeather == WeatherState.Clear)
        {
            // With a period of 40, a last check at hour 100 allows the next roll at hour 140.
            if (inGameHourGlobal - Data.LastBlizzardCheck >= changeWeatherTriesPeriod)
            {
                Data.LastBlizzardCheck = inGameHourGlobal;
                // Rolls a uniform value in [0, 1) against the current chance.
                if ((float)(new Random()).NextDouble() < Data.Chance)
                {
                    Data.LastBlizzardStart = inGameHourGlobal;
                    Data.LastBlizzardDuration = Mathf.CeilToInt(RandomGaussDistributedValue(weatherDurationMin, weatherDurationMax));
                    Debug.Log("Blizzard started. DURATION: " + Data.LastBlizzardDuration + " hrs, IN-GAME HOUR: " + inGameHourGlobal);
                    AuthChangeState(WeatherState.Blizzard);
                    Data.Chance = chance;
                }
                else if (Data.Chance < 0.19)
                    Data.Chance += 0.04f;
            }            
            // Marked dirty on every clear-state update, since the check time or the chance may
            // have changed.
            SetDirty("BlizzardValuesSetted");
        }
    }

    /// <summary>
    /// Maps a standard normal sample from the Box-Muller transform into the given range, so results
    /// cluster around the midpoint.
    /// </summary>
    public static float RandomGaussDistributedValue(float lowerBound, float upperBound)
    {
        var random = new Random();
        double u1 = 1.0 - random.NextDouble(); //uniform(0,1] random doubles
        double u2 = 1.0 - random.NextDouble();
        var value = (float)(Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0f * Math.PI * u2)); //random normal(0,1)
        value = Mathf.Clamp(value, -3, 3) / 3.0f;//to  [-1;1]
        // A negative lower bound becomes 0, and an upper bound below the lower bound collapses to
        // it, so the result is never negative.
        lowerBound = lowerBound >= 0 ? lowerBound : 0;
        upperBound = upperBound >= lowerBound ? upperBound : lowerBound;
        float devider = (upperBound - lowerBound) / 2.0f; 
        // With bounds 10 and 20, the midpoint is 15 and the half-range is 5. A sample of 1.5
        // becomes 0.5 and gives 17.5, which callers round up to 18 hours.
        float randomValue = (((upperBound + lowerBound) / 2.0f) + value * devider);
        return randomValue;
    }


    /// <summary>
    /// Forces a given state on the authority side for debugging.
    /// </summary>
    public void DebugCommandActiveStorm(WeatherState wstate)
    {
        if (!HasAuthority) return;

        if (CurrentWeather != wstate)
        {
            switch (wstate)
            {
                case WeatherState.Clear:
                    AuthChangeState(WeatherState.Clear);
                    // Resetting the check time restarts the try period from now.
                    Data.LastBlizzardCheck = Locator.DayNightControl.WorldTimeHourGlobal;
                    break;
                case WeatherState.Blizzard:
                    // The duration is drawn the same way as for a natural blizzard.
                    Data.LastBlizzardDuration = Mathf.CeilToInt(RandomGaussDistributedValue(weatherDurationMin, weatherDurationMax));                    
                    AuthChangeState(WeatherState.Blizzard);
                    Debug.Log("Blizzard started manually. DURATION: " + Data. LastBlizzardDuration);
                    break;
            }
            SetDirty("DebugBlizzardCommand");
        }
    }


}
