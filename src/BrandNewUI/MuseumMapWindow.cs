/*
 * Shows a museum map terminal's localized title and photo. SetObjectUID looks up the terminal by
 * UID and fills both. OnInit binds each key hint to the mapping controller, and the uninit and
 * update hooks do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
  public class MuseumMapWindow : PlayerUIBehaviour, IObjectWindow
  {
    [SerializeField]
    private Text m_Title;
    [SerializeField]
    private Image m_PhotoImage;

    [SerializeField]
    private KeyHint[] m_Hints;

    private MuseumMapTerminal m_Terminal;

    public KeyValueStorage.UID ObjectUID { get; private set; }

    public void SetObjectUID(KeyValueStorage.UID objectUID)
    {
      ObjectUID = objectUID;
      m_Terminal = Locator.ObjectCreator.Get<MuseumMapTerminal>(ObjectUID);
      m_Title.text = m_Terminal.Title.T();
      m_PhotoImage.sprite = m_Terminal.Photo;
    }

    protected override void OnInit()
    {
      foreach (var hint in m_Hints)
        hint.Init(MappingController);
    }

    protected override void OnUninit()
    {
    }

    protected override void OnUpdate()
    {
    }
  }
}
