// Stand-in for Steamworks.NET's companion script SteamManager: starts the Steam API when it wakes and delivers
// Steam's callbacks every frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    private static SteamManager s_Instance;
    private bool m_Initialized;

    public static bool Initialized
    {
        get { return s_Instance != null && s_Instance.m_Initialized; }
    }

    // One manager lives on across scenes; a later one destroys itself.
    private void Awake()
    {
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_Instance = this;
        DontDestroyOnLoad(gameObject);
        m_Initialized = SteamAPI.Init();
    }

    private void OnDestroy()
    {
        if (s_Instance != this)
            return;
        s_Instance = null;
        if (m_Initialized)
            SteamAPI.Shutdown();
    }

    private void Update()
    {
        if (m_Initialized)
            SteamAPI.RunCallbacks();
    }
}
