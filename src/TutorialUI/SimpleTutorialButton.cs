/*
 * On submit, completes the shelter or workshop icon step chosen by m_ButtonType in the inspector,
 * but only when that step is the tutorial's current one. It removes itself after that, or once the
 * tutorial is finished.
 */
using UnityEngine;

namespace TutorialUI
{
    public class SimpleTutorialButton : AbstractTutorialUIButton
    {
        [SerializeField]
        TutorialButtonType m_ButtonType;

        protected override void OnSubmited(BrandNewUI.CustomSelectable a)
        {
            var needDestroy = false;
            switch (m_ButtonType)
            {
                case TutorialButtonType.Shelter:
                    // Clicking before this step is active does nothing, and the component stays
                    // for a later click.
                    if (Tutorial.ClickShelterIconStep == Tutorial.LastActiveStep)
                    {
                        Tutorial.ClickShelterIconStep.CmdComplete();
                        needDestroy = true;
                    }
                    break;
                case TutorialButtonType.Workshop:
                    if (Tutorial.ClickWorkshopIconStep == Tutorial.LastActiveStep)
                    {
                        Tutorial.ClickWorkshopIconStep.CmdComplete();
                        needDestroy = true;
                    }
                    break;

                default:
                    break;
            }

            // Types other than Shelter and Workshop keep the component until the tutorial
            // finishes.
            if (Tutorial.Finished || needDestroy)
            {
                DeleteUnusedComponent();
            }
        }
    }
}
