/*
 * Completes the camera rotation tutorial step on the first key-down of the rotate-left or
 * rotate-right mapping, then removes this component so the check stops.
 */
using BrandNewUI;
using UnityEngine;

public class RotationTutorial : AbstractTutorial
{
    protected override string StepID
    {
        get { return "Tip_RotateCamera"; }
    }

    protected override void OnUpdate()
    {
        if (MappingController.GetKeyCode(InputAction.RotateLeft).GetKeyDown() ||
            MappingController.GetKeyCode(InputAction.RotateRight).GetKeyDown())
        {
            Player.Tutorial.RotateCameraStep.CmdComplete();
            Destroy(this);
        }
    }
}
