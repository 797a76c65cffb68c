/*
 * Keeps one PlayerListUILine per netId under playerListRect. Lines can be added, updated, marked
 * dead or alive, and removed. Start switches the list to the client layout, which hides the kick
 * column and shifts the days/ping block right by the kick column's width. Lines added afterwards
 * get the same shift, so rows stay aligned with the header.
 */
using Transport;
using UnityEngine;


public class PlayerListUI : MonoBehaviour
{
    [SerializeField]
    private CanvasGroup playerListCanvasGroup;
    public GameObject playerListLine;

    [SerializeField]
    private RectTransform playerListRect;
    [SerializeField]
    private RectTransform daysPingRect;
    [SerializeField]
    private RectTransform kickRect;

    private System.Collections.Generic.List<PlayerListUILine> playerList = new System.Collections.Generic.List<PlayerListUILine>();

    /// <summary>
    /// Only SetClientUI assigns this, setting it to true; once Start has run, every added line
    /// takes the client layout.
    /// </summary>
    private bool isClient;
    private float kickWidth;

    private void Start()
    {
        SetClientUI();
    }

    /// <summary>
    /// Moves a line to a new connection id when its connection is replaced, matching by the old id.
    /// </summary>
    private void LobbyPlayerReplaced(int oldConnId, int newConnId)
    {
        var lobbyPlayer = playerList.Find(x => x.connId == oldConnId);
        if (lobbyPlayer)
        {
            lobbyPlayer.connId = newConnId;
        }
    }

    private void SetClientUI()
    {
        // The width is read before the kick rect is hidden. For example, a width of 40 moves the
        // days/ping rect 40 units right.
        kickWidth = kickRect.sizeDelta.x;
        kickRect.gameObject.SetActive(false);
        daysPingRect.anchoredPosition += Vector2.right * kickWidth;
        isClient = true;
    }

    public void RTTUpdated()
    {
    }

    public int GetDaysCount(uint netId)
    {
        var lobbyPlayer = playerList.Find(x => x.netId == netId);
        // The Unity object bool test is false for both null and destroyed lines. Unknown netIds
        // yield 0.
        if (lobbyPlayer)
        {
            return lobbyPlayer.daysCount;
        }
        return 0;
    }

    /// <summary>
    /// A netId that is already listed is ignored, so repeated calls do not create duplicate lines.
    /// The avatar is passed as null, so the prefab's sprite is kept.
    /// </summary>
    public void AddPlayer(string _name, uint netId, int _days = 0, bool _isDead = false, int connId = 0)
    {
        if (playerList.Exists(x => x.netId == netId))
        {
            return;
        }

        GameObject newPlayerListLine = Instantiate(playerListLine, Vector3.zero, Quaternion.identity);
        newPlayerListLine.transform.SetParent(playerListRect);
        // The scale is reset after parenting, because SetParent keeps the world transform by
        // default and the parent's scale could otherwise shrink or grow the line.
        newPlayerListLine.transform.localScale = Vector3.one;

        PlayerListUILine uiLine = newPlayerListLine.GetComponent<PlayerListUILine>();
        uiLine.netId = netId;
        uiLine.connId = connId;
        uiLine.SetPlayer(_name, null);
        uiLine.SetDays(_days);
        if (_isDead)
        {
            uiLine.Death();
        }
        if (isClient || Player.localId.Value == netId)
        {
            uiLine.SetClientUI(kickWidth);
        }

        playerList.Add(uiLine);
    }

    /// <summary>
    /// Dead players keep their day count, which Death reset to 0.
    /// </summary>
    public void SetDayCount(int days)
    {
        foreach (var playerlistLine in playerList)
        {
            if (!playerlistLine.isDead)
            {
                playerlistLine.SetDays(days);
            }
        }
    }

    /// <summary>
    /// Every line with this netId is updated, though AddPlayer allows only one.
    /// </summary>
    public void PlayerDeath(uint netId)
    {
        foreach (var playerListLine in playerList)
        {
            if (playerListLine.netId == netId)
            {
                playerListLine.Death();
            }
        }
    }

    public void PlayerDeath(ClientId netId)
    {
        Debug.LogError("Not implemented UI method");
    }

    public void PlayerRestart(uint netId)
    {
        foreach (var playerListLine in playerList)
        {
            if (playerListLine.netId == netId)
            {
                playerListLine.Life();
            }
        }
    }

    public void PlayerRestart(ClientId netId)
    {
        Debug.LogError("Not implemented method");
    }

    /// <summary>
    /// Returning right after Remove is needed: continuing the foreach over a modified list would
    /// throw.
    /// </summary>
    public void RemovePlayer(uint netId)
    {
        foreach (var playerlistLine in playerList)
        {
            if (playerlistLine.netId == netId)
            {
                Destroy(playerlistLine.gameObject);
                playerList.Remove(playerlistLine);
                return;
            }
        }
    }

    public void OpenWindow()
    {
        playerListCanvasGroup.SetActive(true);
    }

    /// <summary>
    /// Any open kick confirmations are closed first, so none are still open when the window is next
    /// shown.
    /// </summary>
    public void CloseWindow()
    {
        foreach(PlayerListUILine line in playerList)
        {
            line.CloseKickButtons();
        }
        playerListCanvasGroup.SetActive(false);
    }
}
