/*
 * Black overlay window that fades its Image in on Open and out on Close. Both calls only set the
 * target colour. OnUpdate then moves the image toward that colour each frame and switches the
 * object off once it reaches a near-transparent target.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class BlackScreen : SimpleWindow
    {
        Color m_TargetColor;

        private readonly Color Black = new Color(0, 0, 0, 1);
        private readonly Color Transparent = new Color(0, 0, 0, 0);

        private Image m_Image;
        private Image Image
        {
            get
            {
                return m_Image ?? (m_Image = GetComponent<Image>());
            }
        }

        public override void Open()
        {
            base.Open();

            if (DoesBlockMovingOnKeyboard)
            {
                MappingController.UnregisterMapping(m_MoveRotateMappings);
            }

            MappingController.UnsubscribeToValue(SubscribedValueType.MoveDirection, EmptyMoveDelegate);
            MappingController.UnsubscribeToValue(SubscribedValueType.Scroll, EmptyMoveDelegate);
            m_TargetColor = Black;
        }

        public override void Close()
        {
            base.Close();

            // Kept active after base.Close so the fade-out can still play; OnUpdate switches it
            // off when the fade is done.
            gameObject.SetActive(true);
            m_TargetColor = Transparent;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            if (Image.color == m_TargetColor == false)
            {
                // True while the alpha gap exceeds 0.05, and then the colour halves its distance
                // each frame; otherwise it snaps to the target. Fading from 1 toward 0 gives 0.5,
                // 0.25, 0.125, 0.0625, 0.03125, then 0.
                bool areAlmostEqual = Mathf.Abs(Image.color.a - m_TargetColor.a) > 0.05f;

				if (areAlmostEqual == false)
                {
                    Image.color = m_TargetColor;
				}
                else
                {
                    Image.color = Color.Lerp(Image.color, m_TargetColor, 0.5f);                    
                }
            }
            else if (Image.color.a <= 0.01f)
            {
                gameObject.SetActive(false);
			}
        }
    }
}
