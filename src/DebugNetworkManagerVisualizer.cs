/*
 * Watches two private static fields of UnityEngine.Networking.NetworkManager through reflection,
 * logging each change and optionally showing the latest values on screen. Init resolves the
 * FieldInfo handles once, Update reads both fields every frame and caches them, and OnGUI only
 * displays those cached values.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Logs and displays singleton s_PendingSingleton and s_DomainReload
/// </summary>
internal class DebugNetworkManagerVisualizer : MonoBehaviour
{
    [SerializeField]
    private bool m_EnableGUI;

    private bool m_Init;
    private FieldInfo m_DomainReloadField;
    private FieldInfo m_PendingSingletonField;

    private bool m_LastDomainReload;
    private NetworkManager m_LastPendingSingleton;

    private void Awake()
    {
        // Keeps the watcher alive across scene loads so changes that happen during scene switches
        // are still logged.
        DontDestroyOnLoad(this);
        Init();
    }

    private void Init()
    {
        if (m_Init)
        {
            return;
        }

        var t = typeof(UnityEngine.Networking.NetworkManager);
        m_DomainReloadField = t.GetField("s_DomainReload", BindingFlags.Static | BindingFlags.NonPublic);
        m_PendingSingletonField = t.GetField("s_PendingSingleton", BindingFlags.Static | BindingFlags.NonPublic);
        m_Init = true;
    }

    private void OnGUI()
    {
        if (!m_EnableGUI)
        {
            return;
        }

        GUILayout.Label("Domain reload: " + m_LastDomainReload);
        GUILayout.Label("Pending singleton: " + m_LastPendingSingleton);
        if (m_LastPendingSingleton != null)
        {
            GUILayout.Label("Gameobject name: " + m_LastPendingSingleton.gameObject.name);
        }
    }

    private void Update()
    {
        // Repeated here so the handles are resolved even if Update runs before Awake; the m_Init
        // guard makes later calls return at once.
        Init();

        // GetValue is passed null because both fields are static.
        var domainReload = (bool)m_DomainReloadField.GetValue(null);
        var pendingSingleton = m_PendingSingletonField.GetValue(null) as NetworkManager;

        if (domainReload != m_LastDomainReload)
        {
            Debug.Log($"NetworkManager.s_DomainReload: {domainReload}");
            m_LastDomainReload = domainReload;
        }

        // Comparing against the cached reference logs each change once, including a change to or
        // from null, rather than every frame.
        if (pendingSingleton != m_LastPendingSingleton)
        {
            Debug.Log("NetworkManager.s_PendingSingleton: " + pendingSingleton);
            m_LastPendingSingleton = pendingSingleton;
        }
    }
}
