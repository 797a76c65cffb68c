/*
 * Shows a note object's localized body text and its upper-cased localized title. Both are looked
 * up from the INoteTerminal resolved in SetObjectUID. OnInit binds each key hint to the mapping
 * controller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
  public class NoteWindow : PlayerUIBehaviour, IObjectWindow
  {
    [SerializeField]
    private Text m_MainText;
    [SerializeField]
    private KeyHint[] m_Hints;

    [SerializeField]
    private Text m_TitleText;

    private INoteTerminal m_Note;

    public KeyValueStorage.UID ObjectUID { get; private set; }

    public void SetObjectUID(KeyValueStorage.UID objectUID)
    {
      ObjectUID = objectUID;
      m_Note = Locator.ObjectCreator.Get<INoteTerminal>(ObjectUID);
      m_MainText.text = m_Note.TextWindow.T();
      m_TitleText.text = m_Note.TitleWindow.T().ToUpper();
    }

    protected override void OnInit()
    {
      foreach(var hint in m_Hints)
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
