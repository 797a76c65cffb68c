/*
 * Binds a PercentOption whose Selected is a fraction to a 0–100 slider and a percent label: 0.37
 * shows as slider 37 and "37%", and moving the slider to 50 stores 0.5. The selected-fill image is
 * kept out of Graphics and is toggled only with the outline.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    /// <summary>
    /// Компонент строки с настройкой, которая имеет диапазон (например, громкость)
    /// </summary>
    public class PercentOptionLine : OptionLine
    {
        [SerializeField] private Slider optionSlider;
        [SerializeField] private Text text;
        [SerializeField] private Image selectedFill;

        private PercentOption Option
        {
            get { return base.Option as PercentOption; }
        }

        public override MaskableGraphic[] Graphics
        {
            get { return base.Graphics.Where(g => g != selectedFill).ToArray(); }
        }

        public void Init(PercentOption option)
        {
            base.Init(option);
            optionSlider.onValueChanged.AddListener(SetValue);
            // The listener is already attached, so moving the slider here also calls SetValue,
            // which stores the value back as a fraction.
            UpdateAppearance();
        }

        protected override void UpdateAppearance()
        {
            base.UpdateAppearance();
            var val = Option.Selected * 100f;
            optionSlider.value = val;
            // The cast truncates, so 0.999 shows as "99%".
            text.text = ((int)(Option.Selected * 100f)) + "%";
        }

        void OnDestroy()
        {
            optionSlider.onValueChanged.RemoveAllListeners();
        }

        public void SetValue(float value)
        {
            Option.Selected = value / 100f;
        }

        protected override void ShowOutline(bool value)
        {
            base.ShowOutline(value);

            if (selectedFill != null)
                selectedFill.enabled = value;
        }
    }
}
