/*
 * Drives one bar's width as a fraction of a background rect's width, and can pulse its color
 * between a prime color and a flashing color. The owner updates it each frame with progress, flash
 * speed and a smoothing flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    public class SingleBarControl
    {
        public readonly Image Image;
        public readonly RectTransform BarRecr;
        public readonly RectTransform BgRect;
        public readonly Color PrimeColor;
        public bool Flashing { get; private set; }

        private const float BAR_SMOOTH_SPEED = 100f;
        
        private Color FlashingColor;
        private float m_TargetSizeX;

        public SingleBarControl(RectTransform barRect, RectTransform bgRect, Color primeColor)
        {
            BarRecr = barRect;
            BgRect = bgRect;

            Image = BarRecr.GetComponent<Image>();
            Image.color = primeColor;
            PrimeColor = primeColor;

            // Starts at full background width, so a first smoothed update shrinks from full.
            m_TargetSizeX = BgRect.sizeDelta.x;
        }

        public void StartFlashing(Color color)
        {
            FlashingColor = color;
            Flashing = true;
        }

        public void StopFlashing()
        {
            Image.color = PrimeColor;
            Flashing = false;
        }

        public void Update(float progress, float flashingSpeed, bool smooth)
        {
            var targetSizeX = progress * BgRect.sizeDelta.x;
            // Smoothing moves 100 units per second: with a 200 unit background, going from full to
            // progress 0.5 takes one second.
            m_TargetSizeX = smooth ? Mathf.MoveTowards(m_TargetSizeX, targetSizeX, Time.deltaTime * BAR_SMOOTH_SPEED) : targetSizeX;
            
            BarRecr.sizeDelta = new Vector2(m_TargetSizeX, BarRecr.sizeDelta.y);

            if (Flashing)
            {
                // PingPong sweeps from 0 to 1 and back, so at speed 5 one pulse lasts 0.4 seconds.
                Image.color = Color.Lerp(PrimeColor, FlashingColor, Mathf.PingPong(Time.time * flashingSpeed, 1));
            }
        }
    }
}
