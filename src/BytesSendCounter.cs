/*
 * Measures outgoing traffic from an INetStats byte total. Update, called per frame, adds up
 * unscaled time; once more than the window has passed, it stores the bytes sent since the last
 * sample in a ring buffer. The properties read the latest sample, the root mean square of the
 * stored samples, or the total divided by the time since the first nonzero total.
 */
using UnityEngine;
using Transport;
using System.Linq;

public class BytesSendCounter
{
    public BytesSendCounter(INetStats netStats, float window, uint bufferSize)
    {
        m_NetStats = netStats;
        m_Window = window;

        m_Buffer = new long[bufferSize];
    }

    private readonly INetStats m_NetStats;

    public int Total { get { return m_NetStats.GetBytesCount(); } }

    /// <summary>
    /// m_BufferIndex counts every sample ever written, so the newest sits at (index - 1) % length;
    /// with bufferSize 4 and index 6 that is slot 1.
    /// </summary>
    public int DuringLastWindow { get { return (int)(m_BufferIndex == 0 ? 0 : m_Buffer[(m_BufferIndex - 1) % m_Buffer.Length]); } }

    private readonly float m_Window;
    private readonly long[] m_Buffer;
    private long m_BufferIndex;

    /// <summary>
    /// Number of valid samples, capped at the buffer length once it wraps.
    /// </summary>
    private int BufferCount { get { return m_BufferIndex <= m_Buffer.Length ? (int)m_BufferIndex : m_Buffer.Length; } }

    public int Average
    {
        get
        {
            float time = (Time.unscaledTime - m_FirstUpdateTime);

            return time > 0 ? Mathf.RoundToInt(Total/time) : 0;
        }
    }

    public int RMS
    {
        get
        {
            // The sum of squares is divided as an integer before the square root: samples 3 and 4
            // give (9 + 16) / 2 = 12, then sqrt gives about 3.46, rounded to 3.
            return (BufferCount > 0) ? Mathf.RoundToInt(Mathf.Sqrt(m_Buffer.Take(BufferCount).Select(x => x*x).Sum() / BufferCount)) : 0;
        }
    }

    float m_FirstUpdateTime;

    int m_LastWindowTotal;

    float m_ThisWindow;

    public void Update()
    {
        // Timing starts only after the first byte is sent; zero in m_FirstUpdateTime means not
        // started.
        if (Total > 0)
        {
            if (m_FirstUpdateTime == 0) m_FirstUpdateTime = Time.unscaledTime;

            m_ThisWindow += Time.unscaledDeltaTime;
            if (m_ThisWindow > m_Window)
            {
                m_Buffer[(m_BufferIndex++) % m_Buffer.Length] = Total - m_LastWindowTotal;
                m_LastWindowTotal = Total;

                // Resetting to zero drops any time past the window rather than carrying it into
                // the next one.
                m_ThisWindow = 0;
            }
        }
    }
}
