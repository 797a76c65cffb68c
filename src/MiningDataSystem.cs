/*
 * Loads the Data/Resources JSON asset when the singleton is constructed.
 */
using UnityEngine;

public class MiningDataSystem : BaseDataSystem<MiningDataSystem>
{
	public MiningDataSystem()
	{
        Parse("Data/Resources");
    }
}
