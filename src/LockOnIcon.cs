/*
 * Each time the icon is enabled, it grows from zero scale along m_ScaleCurve over 1 /
 * m_AnimationSpeed seconds, e.g. 0.5 s at the default speed of 2.
 */
using UnityEngine;

public class LockOnIcon : MonoBehaviour
{
    [SerializeField]
    private float m_AnimationSpeed = 2.0f;
    [SerializeField]
    private AnimationCurve m_ScaleCurve;

    private Coroutine m_CurrencyScaleAnimation;

    void OnEnable()
    {
        Animate();
    }

    private void OnDisable()
    {
        if (m_CurrencyScaleAnimation != null)
        {
            StopCoroutine(m_CurrencyScaleAnimation);
            m_CurrencyScaleAnimation = null;
        }
    }

    private void Animate()
    {
        // Any running animation is stopped first, so two coroutines never drive the scale at once.
        if (m_CurrencyScaleAnimation != null)
        {
            StopCoroutine(m_CurrencyScaleAnimation);
            m_CurrencyScaleAnimation = null;
        }
        m_CurrencyScaleAnimation = StartCoroutine(ScaleAnimationCoroutine(m_AnimationSpeed));
    }

    System.Collections.IEnumerator ScaleAnimationCoroutine(float speed)
    {
        float t = 0;
        // Assigning a Vector2 sets the z scale to 0 as well.
        transform.localScale = Vector2.zero;
        while (t < 1)
        {
            t += Time.deltaTime * speed;
            // Clamping makes the final frame evaluate the curve exactly at 1.
            t = Mathf.Min(t, 1);
            transform.localScale = Vector2.one * m_ScaleCurve.Evaluate(t);
            yield return null;
        }
    }
}
