/*
 * Routes toolbar button submits to the tutorial. Build completes whichever open-build-menu step,
 * shelter or workshop, is the last active one. Map completes the open-map step when the tutorial
 * allows map use, then removes itself. The component also removes itself once the tutorial is
 * finished or has no named active step.
 */
using BrandNewUI;
using UnityEngine;

namespace TutorialUI
{
    public class ToolbarTutorialButton : AbstractTutorialUIButton
    {
        [SerializeField]
        ToolbarButtonType m_ButtonType;

        protected override void OnSubmited(CustomSelectable a)
        {
            var lastStep = Tutorial.LastActiveStep;
            // A finished tutorial, a null last step or an empty step name all leave nothing to
            // complete.
            if (Tutorial.Finished || lastStep == null || string.IsNullOrEmpty(lastStep.Name))
            {
                DeleteUnusedComponent();
                return;
            }

            // The Build button keeps its component after completing a step, so the same button
            // serves both the shelter and workshop steps.
            switch (m_ButtonType)
            {
                case ToolbarButtonType.Build:
                    if (lastStep == Tutorial.OpenBuildMenuShelterStep)
                    {
                        Tutorial.OpenBuildMenuShelterStep.CmdComplete();
                    }
                    else if (lastStep == Tutorial.OpenBuildMenuWorkshopStep)
                    {
                        Tutorial.OpenBuildMenuWorkshopStep.CmdComplete();
                    }
                    else if(Tutorial.Finished)
                    {
                        DeleteUnusedComponent();
                    }

                    break;

                case ToolbarButtonType.Map:
                    if (Tutorial.CanUseMap)
                    {
                        // Unlike Build, this does not check the last active step; CanUseMap alone
                        // decides.
                        Tutorial.OpenMapStep.CmdComplete();
                        DeleteUnusedComponent();
                    }

                    break;
            }
        }
    }
}
