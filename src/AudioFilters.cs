/*
 * Toggles a high-pass filter on the same object. The first instance to wake becomes the static
 * Instance, and later ones leave it unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(AudioHighPassFilter))]
public class AudioFilters : MonoBehaviour
{
    private AudioHighPassFilter m_HighPassFilter;

    public static AudioFilters Instance;

    private AudioHighPassFilter HighPassFilter => m_HighPassFilter ?? (m_HighPassFilter = GetComponent<AudioHighPassFilter>());
    
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }
    public void SetHighPassFilter(bool enabled)
    {
        HighPassFilter.enabled = enabled;
    }
}
