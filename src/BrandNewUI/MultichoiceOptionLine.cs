/*
 * Runs an option row that shows the selected choice between left and right arrow images.
 * OptionLine changes the value through AltLeft and AltRight; this class only redraws the choice
 * text and swaps the arrow sprites and text colour to match the highlight state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class MultichoiceOptionLine : OptionLine
    {
        [SerializeField]
        [Header("References")]
        private Text optionText;

        [SerializeField]
        private Image leftButton;

        [SerializeField]
        private Image rightButton;

        [SerializeField]
        [Header("Data")]
        private Sprite defaultLeftSprite;

        [SerializeField]
        private Sprite defaultRightSprite;

        [SerializeField]
        private Sprite selectedLeftSprite;

        [SerializeField]
        private Sprite selectedRightSprite;

        private new MultichoiceOption Option
        {
            get
            {
                return base.Option as MultichoiceOption;
            }
        }

        public void Init(MultichoiceOption option)
        {
            base.Init(option);
        }

        protected override void UpdateAppearance()
        {
            base.UpdateAppearance();
            // Option is the cast of the base option, so it is null unless Init was given a
            // MultichoiceOption.
            optionText.text = Option.SelectedName;
        }

        /// <summary>
        /// Because this overrides the virtual method, base calls from select, deselect and cursor
        /// events also reach the arrows. If either arrow image is unassigned, the option text
        /// colour is left unchanged as well.
        /// </summary>
        protected override void ShowOutline(bool value)
        {
            base.ShowOutline(value);
            if (!(leftButton == null) && !(rightButton == null))
            {
                leftButton.sprite = (value ? selectedLeftSprite : defaultLeftSprite);
                rightButton.sprite = (value ? selectedRightSprite : defaultRightSprite);
                optionText.color = (value ? selectedTextColor : defaultTextColor);
            }
        }
    }
}
