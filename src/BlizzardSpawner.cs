/*
 * Runs a networked blizzard aftermath: the data object syncs the last weather state as one byte,
 * and the behaviour reacts to WeatherController changes only while it holds authority. Each change
 * is stored and marked dirty. When the weather turns from Blizzard to Clear, it first kills
 * existing spawned creatures that stand behind the scenes. Only if none are left in view does it
 * roll a chance, higher on Halloween, to spawn one creature at the behind-the-scenes spawn closest
 * to a random player.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class BlizzardSpawnerData : NetObjects.NetDataAuto
{
    private readonly List<NetObjects.NetDataAuto.IWrapper> m_Wrappers;

    public WeatherState PreviousWeather;

    protected override List<IWrapper> GetWrappers()
    {
        return m_Wrappers;
    }

    public BlizzardSpawnerData()
    {
        // The wrapper list defines the synced fields; its setter and getter convert the weather
        // enum to and from a byte.
        m_Wrappers = new List<NetObjects.NetDataAuto.IWrapper>()
        {
            new ByteWrapper(
                (byte w) => { PreviousWeather = (WeatherState)w; },
                () => { return (byte)PreviousWeather; }, nameof(PreviousWeather)
            )
        };
    }

    public override NetObjects.NetDataType DataType
    {
        get { return NetObjects.NetDataType.BlizzardSpawner; }
    }
}


[RequireComponent(typeof(WeatherController))]
public class BlizzardSpawner : NetObjects.NetBehaviour<BlizzardSpawnerData>
{
    [Header("All creatures with this IDs will be removed on next spawn event!")]
    [SerializeField]
    private string creatureIdRegular = "SmokeGuy";
    [SerializeField]
    private string creatureIdHalloween = "SmokeGuy";

    [SerializeField]
    private float probRegular = 0.2f;
    [SerializeField]
    private float probHalloween = 0.6f;

    private WeatherController m_WeatherController;

    private WeatherController WeatherController
    {
        get
        {
            if (m_WeatherController != null)
            {
                return m_WeatherController;
            }

            return m_WeatherController = GetComponent<WeatherController>();
        }
    }

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        // Starting at Clear means the first change only triggers cleanup after a Blizzard has been
        // recorded.
        Data.PreviousWeather = WeatherState.Clear;
    }

    public override void OnAuthority(bool hasAuthority)
    {
        base.OnAuthority(hasAuthority);
        // The handler is attached only on the authority side and detached when authority is lost,
        // so one peer drives spawning.
        if (HasAuthority)
        {
            WeatherController.WeatherChanged +=
                OnWeatherChanged;
        }
        else
        {
            WeatherController.WeatherChanged -=
                OnWeatherChanged;
        }
    }

    public override void OnUninit()
    {
        base.OnUninit();
        // Detaching here stops the controller from calling into an uninitialized object.
        WeatherController.WeatherChanged -= OnWeatherChanged;
    }

    bool TryRemoveSpawned()
    {
        // Returns true only when every matching creature was behind the scenes and was killed,
        // which includes the case of no matches. Any creature still in view is left alive and
        // makes the result false.
        var cleanUp = true;
        var objs = Locator.ObjectCreator.GetObjectsOfType<Creature>()
            .Where(c => c.id == creatureIdRegular || c.id == creatureIdHalloween).ToArray();
        foreach (var c in objs)
        {
            if (Locator.World.IsPointBehindTheScenes(c.Position))
            {
                c.CommandDie();
            }
            else
            {
                cleanUp = false;
            }
        }

        return cleanUp;
    }

    private void OnWeatherChanged(WeatherState currentState)
    {
        // This guards against an event that arrives after authority has been lost.
        if (!HasAuthority) return;
        bool cleanup = (currentState == WeatherState.Clear) &&
                       (Data.PreviousWeather == WeatherState.Blizzard);
        // The new state is stored and marked dirty before any early return, so every change is
        // recorded and synced.
        Data.PreviousWeather = currentState;
        SetDirty(null);
        if (cleanup)
        {
            cleanup = TryRemoveSpawned();
        }
        // Spawning needs both a Blizzard-to-Clear transition and a full cleanup.
        if (!cleanup)
        {
            return;
        }

        float spawnProb =
            Calendar.Halloween() ? probHalloween : probRegular;
        // The roll must not exceed the chance; with probRegular 0.2, a roll of 0.15 spawns and a
        // roll of 0.5 does not.
        if (Random.value > spawnProb) return;
        var creatureId = Calendar.Halloween() ? creatureIdHalloween : creatureIdRegular;
        var players = Locator.World.AllPlayers().ToArray();
        // The integer Random.Range excludes its upper bound, so any player index from 0 to Length
        // - 1 can be chosen.
        var randomPlayerPosition = players[Random.Range(0, players.Length)].Position;
        var spawnPosition =
            Locator.World.ClosestBehindTheScenesSpawn(randomPlayerPosition);
        Locator.ObjectCreator.RequestCreateWithPosition<Creature>(
            creatureId, spawnPosition, Quaternion.identity,
            (c) => { Debug.Log("Blizzard spawner creature created " + c.DebugInfo); }, false
        );
    }
}
