/*
 * Shows a door's hint at the door's own offset and switches its text with the door's
 * TerminalState. Broken and NonActive show the close text, Active and Error show the open text,
 * and any other state shows an empty string. The text is set again whenever the door raises
 * StateChangedInTerminal.
 */
using UnityEngine;
using BrandNewUI;

public class DoorHintCreator : UIHintCreator<Door>
{
	protected override ShowingType Type => ShowingType.Both;

	protected override Vector3 HintOffset => base.Target.HintOffset;

	protected override string HintText
	{
		get
		{
			switch (base.Target.State)
			{
			case TerminalState.Broken:
			case TerminalState.NonActive:
				return "Dialog:Door:Close".T().ToUpper();
			case TerminalState.Active:
			case TerminalState.Error:
				return "Dialog:Door:Open".T().ToUpper();
			default:
				return "";
			}
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		base.Target.StateChangedInTerminal += OnStateChanged;
	}

	protected override void OnUninit()
	{
		base.OnUninit();
		base.Target.StateChangedInTerminal -= OnStateChanged;
	}

	/// <summary>
	/// The state argument is not read, because HintText reads the door's current State itself.
	/// </summary>
	private void OnStateChanged(TerminalState state)
	{
		if (!(Hint == null))
		{
			Hint.SetText(HintText);
		}
	}
}
