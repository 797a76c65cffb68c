/*
 * Elements that can be highlighted; None is -1, so ToolBuildings takes 0 and a zero-initialized
 * field means ToolBuildings, not None.
 */
namespace BrandNewUI
{
	public enum HighlightedElement
	{
		None = -1,
		ToolBuildings,
		ToolBuildingsShelter,
		ToolBuildingsWorkshop,
		ToolMap,
		ToolJournal,
		ToolEquipment,
		InventorySlot,
		WorkshopReciept,
		ShelterSkill,
		WorkshopUpgrade,
		WorkshopPackup,
		ShelterUpgrade,
		ShelterPackup,
		ChestWithTents,
		Hatch,
		Alaskamap,
		WorkshopBuilding,
		ShelterBuilding,
		CampfireBuilding
	}
}
