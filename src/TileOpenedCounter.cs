/*
 * Plain container for three counters and a list of tile id strings.
 */
using System.Collections.Generic;

public class TileOpenedCounter
{
	public int radiostations;
	public int anomalies;
	public int warehouses;

	public List<string> tilesId = new List<string>();
}
