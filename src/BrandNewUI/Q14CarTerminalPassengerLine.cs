/*
 * Draws one row of a car terminal's passenger list. The row shows either a player, with the icon
 * from the color storage, a white name and the default background, or an empty seat with the empty
 * icon and color. m_CurrentCharacter records what the row shows, so repeated calls for the same
 * state skip the UI writes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
  public class Q14CarTerminalPassengerLine : MonoBehaviour
  {
    [Header("Data")]
    [SerializeField]
    private PlayerColorStorage m_ColorStorage;
    [SerializeField]
    private Sprite m_EmptyIcon;
    [SerializeField]
    private Color m_EmptyColor;
    [SerializeField]
    private Color m_DefaultColor;

    [Header("References")]
    [SerializeField]
    private Image m_Background;
    [SerializeField]
    private Image m_PlayerIcon;
    [SerializeField]
    private Text m_PlayerName;

    private PlayerCharacter m_CurrentCharacter;

    public void SetAsPlayer(PlayerCharacter player, string name)
    {
      // A call with the character already shown returns early, so a new name for that same
      // character is not written.
      if(m_CurrentCharacter == player)
      {
        return;
      }

      m_PlayerIcon.sprite = m_ColorStorage.GetIcon(player);
      m_PlayerName.text = name;
      m_PlayerName.color = Color.white;
      m_Background.color = m_DefaultColor;
      m_CurrentCharacter = player;
    }

    public void SetAsEmpty()
    {
      // Returns early when the row is already marked empty (None), so the empty look is not
      // applied again.
      if(m_CurrentCharacter== PlayerCharacter.None)
      {
        return;
      }

      m_PlayerIcon.sprite = m_EmptyIcon;
      m_PlayerName.text = "empty seat";
      m_PlayerName.color = m_EmptyColor;
      m_Background.color = m_EmptyColor;
      m_CurrentCharacter = PlayerCharacter.None;
    }
  }
}
