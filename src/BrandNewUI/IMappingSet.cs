/*
 * A named set of Mapping entries, returned as an enumerable by GetMappings.
 */
using System.Collections.Generic;

namespace BrandNewUI
{
	public interface IMappingSet
	{
		string Name { get; }

		IEnumerable<Mapping> GetMappings();
	}
}
