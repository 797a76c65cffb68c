/*
 * Gives a click teleporter a hint half a unit up, with translated text that, unlike most hint
 * creators here, is not upper-cased.
 */
using UnityEngine;
using BrandNewUI;

public class ClickTeleporterHintCreator : UIHintCreator<ClickTeleporter>
{
	protected override ShowingType Type => ShowingType.Both;

	protected override Vector3 HintOffset => Vector3.up.WithY(0.5f);

	protected override string HintText => "Dialog:HomeTutorial:Hatch".T();
}
