/*
 * Builds the floating hint text for a buildable target, raised two units above it. A non-empty
 * CustomName is translated and used unless the target's id is "Sign"; otherwise the text comes
 * from the key "Building:" plus the target's Id. Both results are upper-cased.
 */
using UnityEngine;
using BrandNewUI;

public class BuildingHintCreator : UIHintCreator<IBuildable>
{
	protected override ShowingType Type => ShowingType.Both;

	protected override Vector3 HintOffset => Vector3.up * 2f;

	protected override string HintText
	{
		get
		{
			if (base.Target == null)
			{
				Debug.LogError("Target was null");
				return "";
			}
			if (!string.IsNullOrEmpty(base.Target.CustomName) && base.Target.id != "Sign")
			{
				return base.Target.CustomName.T().ToUpper();
			}
			return $"Building:{base.Target.Id}".T(null).ToUpper();
		}
	}
}
