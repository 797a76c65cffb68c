/*
 * Shows a "plant the seeds" hint one unit above a gardener, but only when it can take a seed.
 */
using UnityEngine;
using BrandNewUI;

public class GardenerHintCreator : UIHintCreator<Gardener>
{
	protected override ShowingType Type => ShowingType.Both;

	protected override Vector3 HintOffset => Vector3.up;

	protected override string HintText => "Dialog:S12HomeSweetHome:PlantTheSeeds".T().ToUpper();

	public override void ActivateHint(bool active, OwnerType owner = OwnerType.None)
	{
		// Turning the hint off always passes through, so a hint shown earlier can still be hidden
		// after planting is no longer possible.
		if (base.Target.CanPlantSeed() || !active)
		{
			base.ActivateHint(active, owner);
		}
	}
}
