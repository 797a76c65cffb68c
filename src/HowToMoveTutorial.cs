/*
 * Tutorial step Tip_Move, completed once the player, while standing, holds any of the up, down,
 * left or right keys mapped through MappingController.
 */
using BrandNewUI;

public class HowToMoveTutorial : AbstractTutorial
{         
    protected override string StepID
    {
        get { return "Tip_Move"; }
    }

    protected override void OnUpdate()
    {
        // No completion while the player isn't standing.
        if (!Player.Control.Standing)
        {
            return;
        }

        if (MappingController.GetKeyCode(InputAction.Up).GetKey()
            || MappingController.GetKeyCode(InputAction.Down).GetKey()
            || MappingController.GetKeyCode(InputAction.Left).GetKey()
            || MappingController.GetKeyCode(InputAction.Right).GetKey())
        {
            Player.Tutorial.HowToMoveStep.CmdComplete(); 
        }
         
    }
     
}
