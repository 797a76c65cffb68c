/*
 * Tutorial for the "Tip_TrySprint" step; whenever the player is sprinting it asks the tutorial
 * system to complete the sprint step.
 */
namespace BrandNewUI
{
    public class SprintTutorial : AbstractTutorial
    {
        protected override string StepID => "Tip_TrySprint";

        protected override void OnUpdate()
        {
            if (Player.InSprint)
            {
                TutorialHintSystem.Instance.UseSprintStep.CmdComplete();
            }
        }
    }
}
