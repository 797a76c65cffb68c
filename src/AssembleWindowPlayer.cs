/*
 * Shows one player slot. SetPlayer maps a character name to a portrait sprite and then sets the
 * ready icon through SetReadyTo. SetEmpty clears the slot by sending blank values through that
 * same path, so a cleared slot shows the fallback portrait and the not-ready icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class AssembleWindowPlayer : MonoBehaviour
{
  public Image playerIcon;
  /// <summary>
  /// Index 0 is the fallback portrait and indices 1 to 8 belong to the named characters, so this
  /// array needs at least nine entries.
  /// </summary>
  public Sprite[] characterSprites;
  public Image readyIcon;
  public Sprite notReadySprite;
  public Sprite readySprite;
  public string myNickname = "";
  public uint uId;
  public bool isReady;

  public void SetPlayer(string _nickname, string _character, bool _isReady)
  {
    this.myNickname = _nickname;
    // Any name not listed below, including the blank one SetEmpty passes, falls to the default
    // branch and shows sprite 0.
    switch (_character)
    {
      case "William":
        this.playerIcon.sprite = this.characterSprites[1];
        break;
      case "Cole":
        this.playerIcon.sprite = this.characterSprites[2];
        break;
      case "Vivian":
        this.playerIcon.sprite = this.characterSprites[3];
        break;
      case "Oliver":
        this.playerIcon.sprite = this.characterSprites[4];
        break;
      case "Anna":
        this.playerIcon.sprite = this.characterSprites[5];
        break;
      case "Chang":
        this.playerIcon.sprite = this.characterSprites[6];
        break;
      case "Robin":
        this.playerIcon.sprite = this.characterSprites[7];
        break;
      case "Jeffrey":
        this.playerIcon.sprite = this.characterSprites[8];
        break;
      default:
        this.playerIcon.sprite = this.characterSprites[0];
        break;
    }
    this.SetReadyTo(_isReady);
  }

  public void SetReadyTo(bool _isReady)
  {
    // Stores the flag together with the icon swap so that isReady always matches the sprite shown.
    this.isReady = _isReady;
    if (_isReady)
      this.readyIcon.sprite = this.readySprite;
    else
      this.readyIcon.sprite = this.notReadySprite;
  }

  public void SetEmpty()
  {
    this.SetPlayer("", "", false);
  }
}
