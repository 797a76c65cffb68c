/*
 * Byte-sized tile categories, from Custom (0) through Simple (11).
 */
using System;

[Serializable]
public enum TileType : byte
{
	Custom,
	MainQuest,
	PowerStation,
	SideQuest,
	SideQuest2,
	Radiostation,
	Anomaly,
	Anomaly2,
	Warehouse,
	SimpleRegion,
	SimpleRegion2,
	Simple
}
