/*
 * Blinking highlight that pulses the alpha of a background Image between 0 and 0.6 while active.
 * ActivateHighlight switches it and reports the new state through HighlightWasActivated. Update
 * moves intensity up and down at BlinkSpeed per second and writes it, clamped, to the alpha.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Highlighter : MonoBehaviour {
    [SerializeField]
    private Image m_HighlightBackground;

    public System.Action<bool> HighlightWasActivated = (a) => { };
    private bool isActive = false;

    private float intensity;
    private const float LowerBound = 0;
    private const float UpperBound = 0.6f;
    private const float BlinkSpeed = 1.2f;
    bool grow = true;

    Image HighlightBackground {
        get {
            // Falls back to a child named "HighligherBg" when no image is assigned; if there is
            // none, the lookup is retried on every access.
            if (m_HighlightBackground == null) {
                m_HighlightBackground = transform.Find("HighligherBg") == null ? null : transform.Find("HighligherBg").GetComponent<Image>();
            }
            return m_HighlightBackground;
        }
    }

    float Alpha {
        get {
            if (HighlightBackground != null) {
                return HighlightBackground.color.a;
            }
            // -1 marks "no image", which Update uses to skip the blink.
            return -1;
        }
        set {
            if (HighlightBackground != null) {
                HighlightBackground.color = new Color(HighlightBackground.color.r, HighlightBackground.color.g, HighlightBackground.color.b, value);
            }
        }
    }

    void Update() {
        if (isActive && Alpha >= 0) {
            if (grow) {
                // At 60 fps each frame adds 1.2 / 60 = 0.02, so rising from 0 to 0.6 takes about
                // half a second; any overshoot is clamped below.
                intensity += BlinkSpeed * Time.deltaTime;
                if (intensity > UpperBound) {
                    grow = !grow;
                }
            } else {
                intensity -= BlinkSpeed * Time.deltaTime;
                if (intensity < 0) {
                    grow = !grow;
                }
            }
            Alpha = Mathf.Clamp(intensity, 0, UpperBound);
        }
    }

    public void ActivateHighlight(bool isActivate) {
        isActive = isActivate;

        if (isActive) {
            Alpha = 0f;
            intensity = Alpha;
        }
        else Alpha = 0f;
        HighlightWasActivated(isActive);
    }
}
