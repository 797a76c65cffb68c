/*
 * Starts and stops a looping sound on the required Sound component, using the sound key and
 * distance set in the inspector.
 */
using UnityEngine;

/// <summary>
/// Управление звуком в префабах.
/// </summary>
[RequireComponent(typeof(Sound))]
public class WendigoExpositionSound : MonoBehaviour
{
    [SerializeField]
    private float m_Distance = 10;


    [SerializeField]
    private string m_ExpositionSound;

    private Sound m_Sound;

    private Sound Sound
    {
        get
        {
            // Fetched on first use and cached for later calls.
            return m_Sound != null ? m_Sound :
                m_Sound = GetComponent<Sound>();
        }
    }

    public void CmdStartPlaying()
    {
        Sound.CmdLoop(m_ExpositionSound, m_Distance);
    }

    public void CmdStop()
    {
        Sound.CmdStop();
    }
}
