/*
 * Builds the complete list of console commands for one console, passing that console to every
 * command's constructor, and exposes the list for enumeration. Both consoles in the document look
 * commands up by taking the first entry whose name matches, so list order decides which command
 * wins when two share a name. The list is filled once, in the constructor, and both enumerators
 * walk that same list.
 */
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Набор всех команд консоли.
/// </summary>
public class CommandStorage : IEnumerable<ConsoleCommand>
{
    /// <summary>
    /// Only the reference is readonly: callers can still add or remove commands, and the
    /// enumerators below reflect such changes because they walk this same list.
    /// </summary>
    public readonly List<ConsoleCommand> Commands;


    /// <summary>
    /// Every command receives the same console instance, so a storage belongs to the console that
    /// built it; each console in the document builds its own storage and passes itself.
    /// </summary>
    public CommandStorage(IConsole console)
    {
        // All commands are constructed here in one go, so a command constructor that throws makes
        // the whole storage fail, and with it the console's Awake or constructor.
        Commands = new List<ConsoleCommand>
        {
            new TurnLocalNavMeshBuilder(console),
            new BlizzardCommand(console),
            new CctCommand(console),
            new CompleteTaskCommand(console),
            new CreatureCommand(console),
            new DebugCommand(console),
            new EffectCommand(console),
            new ExperienceCommand(console),
            new FpsCommand(console),
            new GodCommand(console),
            new HelpCommand(console),
            new HideCommand(console),
            new ItemCommand(console),
            new KillCommand(console),
            new MapCommand(console),
            new MappingCommand(console),
            new MasterStoreCommand(console),
            new NearCommand(console),
            new PoolCommand(console),
            new QuestItemCommand(console),
            new RegenCommand(console),
            new RespawnCommand(console),
            new ReturnCommand(console),
            new SaveCommand(console),
            new ShowCommand(console),
            new SkillCommand(console),
            new SlaveStoreCommand(console),
            new SpeechCommand(console),
            new StatCommand(console),
            new TeleportCommand(console),
            new ThinkCommand(console),
            new TileCommand(console),
            new TimescaleCommand(console),
            new AchievementCommand(console),
            new WoodstoneCommand(console),
            new ToggleAiGraphCommand(console),
            new SetPosCommand(console),
            new DomesticateNearestCreature(console),
            new BuildIfPossibleCommand(console),
            new DebugInfoCommand(console),
            new DebugSettingsCommand(console),
            new QuestEventCommand(console),
            new NetTransformCommand(console),
            new IdnentityInfoCommand(console),
            new FlushCommand(console),
            new ResurrectCommand(console),
            new ObjectLimitCommand(console),
            new StandingCommand(console),
            new HubCommand(console),
            new BreakItemCommand(console),
            new EvvirixCommand(console),
            new CreateTamedCreature(console),
            new NetManager.DebugUI.Command(console),
            new DebugRecorder.Command(console),
            new TheDoorCommand(console),
            new OpenTilesCommand(console),
            new DaysCommand(console),
            new HideUiCommand(console),
            new ChangeTerminalStateCommand(console),
            new WendigoCommand(console),
            new PlayerStateCommand(console),
            new ChangeNewTerminalStateCommand(console),
            new CameraBindCommand(console),
            new TinkeringDurationCommand(console),
            new BluePrintsCommand(console),
            new RemoteCommand(console),
            new SuitCommand(console),
            new NoclipCommand(console),
            new EndingCommand(console)
        };
    }


    /// <summary>
    /// Returns the list's own enumerator, so changing Commands while a foreach over this storage is
    /// running makes List throw InvalidOperationException.
    /// </summary>
    public IEnumerator<ConsoleCommand> GetEnumerator()
    {
        return Commands.GetEnumerator();
    }


    /// <summary>
    /// The non-generic form required by IEnumerable returns the same list enumerator, so both paths
    /// see identical contents in the same order.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return Commands.GetEnumerator();
    }
}
