/*
 * Shows one chat line, either a coloured nickname with text or a bare info text, and fades it out
 * when its lifetime runs out while the chat window is closed. ChatWindow instantiates it, calls
 * Init to hook ActiveChanged, then calls SetMessage or SetInfoMessage. Update counts the lifetime
 * down, and OnChatActiveChanged shows every line while the chat is open.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
namespace BrandNewUI
{
  public class ChatMessageByPlayer : MonoBehaviour
  {
    [SerializeField]
    [Header("References")]
    private Text m_PlayerNicknameText;
    [SerializeField]
    private Text m_MessageText;
    [SerializeField]
    [Header("Data")]
    private PlayerColorStorage m_ColorStorage;
    [SerializeField]
    [Range(5f, 40f)]
    private int m_FitNicknameSize = 19;
    [SerializeField]
    private float m_LifeTime = 15f;
    private ChatWindow m_ChatWindow;
    private Coroutine m_FadeCoroutine;
    private float m_CurrentLifeTime;

    /// <summary>
    /// Alpha is read from the nickname only but written to both texts, so they fade together.
    /// </summary>
    private float Alpha
    {
      get
      {
        return this.m_PlayerNicknameText.color.a;
      }
      set
      {
        Color nicknameColor = this.m_PlayerNicknameText.color;
        Color messageColor = this.m_MessageText.color;
        nicknameColor.a = messageColor.a = value;
        this.m_PlayerNicknameText.color = nicknameColor;
        this.m_MessageText.color = messageColor;
      }
    }

    public void Init(ChatWindow chatWindow)
    {
      this.m_ChatWindow = chatWindow;
      this.m_ChatWindow.ActiveChanged += new System.Action<bool>(this.OnChatActiveChanged);
    }

    private void OnDestroy()
    {
      if (!(this.m_ChatWindow != null))
        return;
      this.m_ChatWindow.ActiveChanged -= new System.Action<bool>(this.OnChatActiveChanged);
    }

    public void SetMessage(string sender, PlayerCharacter senderCharacter, string message, bool senderIsUIOwner, float lifeTime = -1f)
    {
      // -1 selects the default m_LifeTime (15 s); ChatWindow passes 0 for history lines, so those
      // start already expired.
      this.m_CurrentLifeTime = (double) lifeTime == -1.0 ? this.m_LifeTime : lifeTime;
      this.m_PlayerNicknameText.gameObject.SetActive(true);
      this.m_PlayerNicknameText.color = this.m_ColorStorage.GetColor(senderCharacter);
      // With size 19, a 25-character nickname becomes its first 19 characters plus "..." (22 in
      // all); the owner suffix is added after this cut.
      if (sender.Length > this.m_FitNicknameSize)
        this.m_PlayerNicknameText.text = sender.Substring(0, this.m_FitNicknameSize) + "...";
      else
        this.m_PlayerNicknameText.text = sender;
      if (senderIsUIOwner)
        this.m_PlayerNicknameText.text += string.Format(" ({0})", ("Simple:You").T((System.Collections.Generic.Dictionary<string, System.Func<string>>) null, null));
      this.m_MessageText.text = message;
    }

    public void SetInfoMessage(string message)
    {
      this.m_CurrentLifeTime = this.m_LifeTime;
      this.m_PlayerNicknameText.gameObject.SetActive(false);
      this.m_MessageText.text = message;
    }

    private void Update()
    {
      if (this.m_ChatWindow.IsActive)
        this.Alpha = 1f;
      this.m_CurrentLifeTime -= Time.deltaTime;
      // The countdown runs even while the chat is open, but fading starts only once the time is
      // spent and the chat is closed.
      if (this.m_CurrentLifeTime > 0.0 || this.m_ChatWindow.IsActive)
        return;
      this.m_CurrentLifeTime = 0.0f;
      if (this.m_FadeCoroutine != null)
        this.StopCoroutine(this.m_FadeCoroutine);
      this.m_FadeCoroutine = this.StartCoroutine(this.Fade(0.0f, 4f));
    }

    /// <summary>
    /// Steps alpha toward the target at speed units per second; at Update's speed of 4, a fade from
    /// 1 to 0 takes 0.25 s.
    /// </summary>
    private IEnumerator Fade(float to, float speed)
    {
      while (this.Alpha != to)
      {
        this.Alpha = Mathf.MoveTowards(this.Alpha, to, Time.deltaTime * speed);
        yield return null;
      }
      this.m_FadeCoroutine = null;
    }

    private void OnChatActiveChanged(bool active)
    {
      if (active)
        this.Alpha = 1f;
      else
        this.Alpha = this.m_CurrentLifeTime <= 0.0 ? 0.0f : 1f;
    }
  }
}
