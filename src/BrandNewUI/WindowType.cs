/*
 * Window ids; None is -1, so Workshop is 0 and a zero-initialized WindowType is Workshop rather
 * than None. Appending a member keeps the existing numbers, while inserting one shifts every later
 * value.
 */
namespace BrandNewUI
{
	public enum WindowType
	{
		None = -1,
		Workshop,
		Chest,
		Map,
		Shelter,
		Equipment,
		Journal,
		FetchQuestItemTaker,
		BunkerActivator,
		TheDoorActivator,
		NearDeathWindow,
		RenameCreature,
		DeathWindow,
		Sign,
		Lowralralia,
		Note,
		ComputerNote,
		TransitSystem,
		AutoKitchen,
		SkipTutorial,
		BlackScreen,
		Workbench,
		TrainingTerminal,
		EndOfPartOne,
		FrameTerminal,
		Console,
		MuseumMap,
		BlackScreen_ClientDirector,
		Vault,
		Q14CarTerminalWindow,
		Periscope,
		Q17CaptainNote,
		Turret,
		FinalTeleportWindow,
		LaboratoryTeleporterWindow
	}
}
