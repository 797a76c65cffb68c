/*
 * One row of the player list: name, avatar, days survived, ping and kick controls. The parent list
 * sets netId and connId and calls these methods. Death and Life switch the avatar between a
 * grayscale material and none. The kick confirmation buttons are guarded by isKickButtons, so
 * opening or closing twice has no further effect.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerListUILine : MonoBehaviour
{
    [SerializeField] private Text nameText;

    [SerializeField] private Text daysText;
    [SerializeField] private Text pingText;

    [SerializeField] private Image avatar;
    [SerializeField] private Material grayscale;

    [SerializeField] private RectTransform daysPingRect;
    [SerializeField] private GameObject kickButton;
    [SerializeField] private GameObject kickCheckButtons;

    /// <summary>
    /// Mirrors the number shown in daysText; GetDaysCount in the list reads it from here.
    /// </summary>
    public int daysCount = 0;
    public bool isDead;
    /// <summary>
    /// True while the kick confirmation buttons are shown.
    /// </summary>
    public bool isKickButtons;

    public uint netId;
    public int connId;
    public string playerName;
    public int ping;

    /// <summary>
    /// A null avatar keeps the line's current one.
    /// </summary>
    public void SetPlayer(string _name, Sprite _avatar)
    {
        playerName = _name;
        nameText.text = _name;
        if (_avatar != null)
        {
            avatar.sprite = _avatar;
        }
    }

    /// <summary>
    /// Hides the kick button and shifts the days/ping block right by the given width, the same
    /// shift the list header gets.
    /// </summary>
    public void SetClientUI(float _offset)
    {
        kickButton.SetActive(false);
        daysPingRect.anchoredPosition += Vector2.right * _offset;
    }

    public void SetDays(int _days)
    {
        daysCount = _days;
        daysText.text = daysCount.ToString();
    }

    public void SetPing(int _ping)
    {
        ping = _ping;
        pingText.text = ping.ToString();
    }

    /// <summary>
    /// Death also resets days to 0. Life does not restore them; they stay 0 until the next SetDays.
    /// </summary>
    public void Death()
    {
        isDead = true;
        avatar.material = grayscale;
        daysCount = 0;
        daysText.text = daysCount.ToString();
    }

    public void Life()
    {
        isDead = false;
        // A null material makes the Image draw with its default material again.
        avatar.material = null;
    }

    /// <summary>
    /// The guard keeps the click sound from playing again while the buttons are already open.
    /// </summary>
    public void OpenKickButtons()
    {
        if (!isKickButtons)
        {
            BackgroundSound.instance.PlaySound("MouseClick");
            kickCheckButtons.SetActive(true);
            isKickButtons = true;
        }
    }

    public void CloseKickButtons()
    {
        if(isKickButtons == true)
        {
            kickCheckButtons.SetActive(false);
            isKickButtons = false;
        }
    }

    /// <summary>
    /// Only plays the click, closes the confirmation and logs; nothing here removes the player.
    /// </summary>
    public void KickConfirmed()
    {
        BackgroundSound.instance.PlaySound("MouseClick");
        CloseKickButtons();
        Debug.Log("KickConfirmed");
    }

    public void KickCanceled()
    {
        BackgroundSound.instance.PlaySound("MouseClick");
        CloseKickButtons();
    }
}
