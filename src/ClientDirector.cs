/*
 * Decides whether the local client is ready. Each NetUpdate, once a locator is injected, checks
 * that the tiles around the player have created objects. It raises OnReadyStatusUpdated when the
 * result changes and enables or disables created objects every time. The player's UID comes from
 * Client.PlayerCreated. While loading, it checks every tile in range; once all of them exist,
 * m_IsGameLoaded latches true and only the player's own tile is checked.
 */
using KeyValueStorage;
using Transport;
using UnityEngine;

public class ClientDirector
{
    public readonly Client Client;

    private GameServiceLocator m_Locator;

    private UID m_PlayerUID;

    /// <summary>
    /// Starts false, so the first event fires only when readiness first becomes true.
    /// </summary>
    private bool m_PreviousReadyStatus;

    private bool m_ReadyStatus;

	private bool m_IsGameLoaded;
	
	public bool Ready { get { return m_ReadyStatus; } }

    public ClientDirector(string username, ClientConnectDirections directions, Client client)
    {
        Client = client;
        Client.PlayerCreated += OnPlayerCreated;
    }

    /// <summary>
    /// The empty default handler lets the event be raised without a null check.
    /// </summary>
    public event System.Action<bool> OnReadyStatusUpdated = a => {};

    public void InjectLocator(GameServiceLocator locator)
    {
        m_Locator = locator;
    }

    private void OnPlayerCreated(UID uid)
    {
        m_PlayerUID = uid;
    }

    public string DebugString
    {
        get
        {
            return string.Format("ClientDirector is {0} Ready", (m_ReadyStatus ? "" : "NOT"));
        }
    }

    /// <summary>
    /// Does nothing until InjectLocator has been called.
    /// </summary>
    public void NetUpdate()
    {
        if (m_Locator != null)
        {
            UpdateReadyStatus();
        }
    }

    private void UpdateReadyStatus()
    {
        bool ready = true;

        NetObjects.NetBehaviour playerController = m_Locator.ObjectCreator.Get(m_PlayerUID);

        Index tileIndex = new Index();
        // A tile whose UID is invalid never blocks readiness; only valid tiles with no created
        // object do.
        UID tileUID = UID.Invalid;

        if (m_PlayerUID.IsValid && playerController != null)
        {
			//only when the game is loaded
            if (m_IsGameLoaded)
            {
                tileIndex = Index.FromCode(playerController.Identity.TileCode);
                tileUID = m_Locator.World.GetTileUID(tileIndex);
                if (tileUID.IsValid && m_Locator.ObjectCreator.Get(tileUID) == null)
                {
                    ready = false;
                }
            }
			//initially while the game is loading
			else
			{
				// The radius is TileTemplate.size times ActiveRadius, and the scan stops at the
				// first missing tile.
				foreach (var index in Index.InRange(playerController.transform.position, TileTemplate.size * m_Locator.DebugSettings.ActiveRadius))
				{
					tileUID = m_Locator.World.GetTileUID(index);
					if (tileUID.IsValid && m_Locator.ObjectCreator.Get(tileUID) == null)
					{
						ready = false;
						break;
					}
				}
				// Latches: nothing in this class sets it back to false.
				m_IsGameLoaded = ready;
			}
        }
        else
        {
            ready = false;
        }

        m_ReadyStatus = ready;

        if (m_PreviousReadyStatus != m_ReadyStatus)
        {
            m_PreviousReadyStatus = m_ReadyStatus;
            OnReadyStatusUpdated(m_ReadyStatus);
        }

        // Called on every update, not only when the status changes.
        m_Locator.ObjectCreator.EnableObjects(m_ReadyStatus);
    }
}
