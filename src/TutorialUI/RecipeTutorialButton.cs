/*
 * Ties the stone axe recipe icon to the crafting tutorial. Its handlers listen on the
 * WorkshopRecieptIcon rather than on the selectable. Selecting the "StoneAxe" recipe completes the
 * choose-axe step, and submitting it completes both the choose and the craft steps. Any other
 * recipe removes the component at its first selection or submit, so only the stone axe icon keeps
 * it.
 */
using BrandNewUI;

namespace TutorialUI
{
    public class RecipeTutorialButton : AbstractTutorialUIButton
    {
        WorkshopRecieptIcon m_Receipt;
        private WorkshopRecieptIcon Receipt
        {
            get
            {
                if (m_Receipt == null)
                {
                    m_Receipt = GetComponent<WorkshopRecieptIcon>();
                }

                return m_Receipt;
            }
        }

        protected override void OnSelected(CustomSelectable a)
        {
            var id = Receipt.RecieptId;
            switch (id)
            {
                case "StoneAxe":
                    // The component stays subscribed after completing, so each later selection
                    // calls CmdComplete again.
                    Tutorial.ChooseStoneAxeStep.CmdComplete();
                    break;
                default:
                    // A recipe with no case here has no tutorial role, so the hook is removed.
                    DeleteUnusedComponent();
                    break;
            }
        }

        protected override void OnSubmited(CustomSelectable a)
        {
            var id = Receipt.RecieptId;
            switch (id)
            {
                case "StoneAxe":
                    // The choose step is completed first, so submitting without a prior selection
                    // still advances both steps in order.
                    Tutorial.ChooseStoneAxeStep.CmdComplete();
                    Tutorial.ClickCraftAxeStep.CmdComplete();
                    break;
                default:
                    DeleteUnusedComponent();
                    break;
            }
        }

        /// <summary>
        /// Subscribes to the receipt's Selected and Submited events instead; base.Awake is not
        /// called.
        /// </summary>
        protected override void Awake()
        {
            Receipt.Selected += OnSelected;
            Receipt.Submited += OnSubmited;
        }

        /// <summary>
        /// The receipt handlers are removed first, then the base unsubscribes and destroys this
        /// component.
        /// </summary>
        protected override void DeleteUnusedComponent()
        {
            Receipt.Selected -= OnSelected;
            Receipt.Submited -= OnSubmited;
            base.DeleteUnusedComponent();
        }
    }
}
