/*
 * Runs the in-game chat panel. It builds a line for each stored and received ChatMessage, and it
 * opens and closes the input field through the Chat and Back inputs. Opening shows the panel
 * chrome, registers the back and input-field mapping sets, and takes the scroll input. It also
 * blocks the move and look values, and raises ActiveChanged so message lines show or fade.
 * Accepted text is either sent through ChatController or handled as a local /unstuck command.
 * Every path that closes the panel goes through the IsActive setter.
 */
using NetObjects;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
  public class ChatWindow : SelectableRootPlayerUIBehaviour
  {
    /// <summary>
    /// Starts with an empty handler so it can be raised without a null check, even from Awake
    /// before any line subscribes.
    /// </summary>
    public event Action<bool> ActiveChanged = a => { };

    [SerializeField]
    [Header("Prefabs")]
    private ChatMessageByPlayer m_ChatMessageByPlayer;
    [Header("References")]
    [SerializeField]
    private RectTransform m_MessagesRoot;
    [SerializeField]
    private ScrollRect m_Scroll;
    [SerializeField]
    private InputField m_InputField;
    [SerializeField]
    private OutlineSelectable m_InputFieldSelectable;
    [SerializeField]
    private Image m_ChatBackground;
    [SerializeField]
    private Image m_ChatScrollHandle;
    [SerializeField]
    private GameObject m_ChatBorder;
    [SerializeField]
    private GameObject m_HintsRoot;
    [SerializeField]
    private KeyHint[] m_Hints;
    private float m_UnstuckLastUse;
    /// <summary>
    /// Shared no-op handlers. They claim inputs and values so other mappings don't react while the
    /// chat is open, and one instance is kept so unsubscribing matches it.
    /// </summary>
    private readonly Action<InputKeyActionType> m_EmptyCallback = a => { };
    private readonly Action<Vector2> m_EmptyValueSubscriber = a => { };
    private const float SCROLL_HIDE_TRESHOLD = 0.5f;
    private float m_LastScrollPosition;
    private float m_UnusedScrollTime;
    private bool m_ScrollFaded;
    private MappingSet m_MainMappings;
    private MappingSet m_BackMappings;
    private MappingSet m_InputFieldMappings;

    public bool IsActive
    {
      get
      {
        // The panel counts as open only if all five visual parts are on; a partly shown panel
        // reads as closed.
        if (this.m_ChatBackground.enabled && this.m_ChatBorder.activeSelf && this.m_HintsRoot.activeSelf && this.m_InputFieldSelectable.gameObject.activeSelf)
          return this.m_Scroll.vertical;
        return false;
      }
      private set
      {
        this.m_Scroll.vertical = value;
        this.m_ChatBackground.enabled = value;
        this.m_ChatScrollHandle.enabled = value;
        this.m_ChatBorder.SetActive(value);
        this.m_HintsRoot.SetActive(value);
        this.m_InputFieldSelectable.gameObject.SetActive(value);
        // The window object itself stays active in both states; only its chrome is toggled, so
        // closed messages can keep fading.
        this.gameObject.SetActive(true);
        this.ActiveChanged(value);
        // Before OnInit, as in Awake, only the visuals and the event change; no mappings are
        // touched.
        if (!this.Initialized)
          return;
        if (value)
        {
          this.Root.RegisterMapping();
          this.MappingController.RegisterMapping(this.m_BackMappings);
          // Select then Submit must run in this order. Submit raises Submited, whose handler
          // activates the InputField and registers m_InputFieldMappings.
          this.m_InputFieldSelectable.Select();
          this.m_InputFieldSelectable.Submit();
          this.MappingController.SubscribeToValue(SubscribedValueType.Scroll, new Action<Vector2>(this.OnScroll));
          this.MappingController.SubscribeToValue(SubscribedValueType.MoveDirection, this.m_EmptyValueSubscriber);
          this.MappingController.SubscribeToValue(SubscribedValueType.LookingDirection, this.m_EmptyValueSubscriber);
        }
        else
        {
          this.Root.UnregisterMapping();
          this.MappingController.UnregisterMapping(this.m_BackMappings);
          // Closing also drops the input-field set registered on submit, so no closing path leaves
          // keys swallowed.
          this.MappingController.UnregisterMapping(this.m_InputFieldMappings);
          this.MappingController.UnsubscribeToValue(SubscribedValueType.Scroll, new Action<Vector2>(this.OnScroll));
          this.MappingController.UnsubscribeToValue(SubscribedValueType.MoveDirection, this.m_EmptyValueSubscriber);
          this.MappingController.UnsubscribeToValue(SubscribedValueType.LookingDirection, this.m_EmptyValueSubscriber);
        }
      }
    }

    private bool ScrollFaded
    {
      get
      {
        return this.m_ScrollFaded;
      }
      set
      {
        this.m_ScrollFaded = value;
        // The fade ignores time scale and lasts 0.3 s.
        this.m_Scroll.verticalScrollbar.targetGraphic.CrossFadeAlpha(this.m_ScrollFaded ? 0.0f : 1f, 0.3f, true);
      }
    }

    private void Awake()
    {
      this.IsActive = false;
    }

    protected override void OnInit()
    {
      base.OnInit();
      // Hints get the mapping controller before any mapping is registered.
      foreach (KeyHint keyHint in this.m_Hints)
        keyHint.Init(this.MappingController);
      this.Locator.ChatController.MessageReceived += new Action<ChatMessage>(this.OnChatMessageReceived);
      this.m_InputFieldSelectable.Submited += new Action<CustomSelectable>(this.OnInputFieldSubmited);
      this.m_InputFieldSelectable.Selected += new Action<CustomSelectable>(this.OnInputFieldSelected);
      this.m_InputFieldSelectable.Deselected += new Action<CustomSelectable>(this.OnInputFieldDeselected);
      Dictionary<InputAction, Action<InputKeyActionType>> actions = new Dictionary<InputAction, Action<InputKeyActionType>>();
      // Binds every input except None and Back to a no-op, so typing doesn't trigger game actions.
      // Back stays free for m_BackMappings, and Chat is then rebound to accept the text.
      foreach (InputAction inputAction in Enum.GetValues(typeof(InputAction)))
      {
        if (inputAction != InputAction.None && inputAction != InputAction.Back)
          actions.Add(inputAction, this.m_EmptyCallback);
      }
      actions[InputAction.Chat] = new Action<InputKeyActionType>(this.OnInputAccept);
      this.m_InputFieldMappings = new MappingSet("Chat_InputField", actions);
      this.m_BackMappings = new MappingSet("Chat_Back", new Dictionary<InputAction, Action<InputKeyActionType>>()
      {
        {
          InputAction.Back,
          new Action<InputKeyActionType>(this.OnBack)
        }
      });
      this.m_MainMappings = new MappingSet("Chat_Main", new Dictionary<InputAction, Action<InputKeyActionType>>()
      {
        {
          InputAction.Chat,
          new Action<InputKeyActionType>(this.OnChat)
        }
      });
      // Only the Chat key is listened for while the panel is closed.
      this.MappingController.RegisterMapping(this.m_MainMappings);
      foreach (ChatMessage chatMessage in this.Locator.ChatController.AllChatMessages)
        this.CreateMessageInstance(chatMessage, 0f);
    }

    protected override void OnUninit()
    {
      base.OnUninit();
      this.MappingController.UnregisterMapping(this.m_MainMappings);
      this.Locator.ChatController.MessageReceived -= new Action<ChatMessage>(this.OnChatMessageReceived);
      this.m_InputFieldSelectable.Submited -= new Action<CustomSelectable>(this.OnInputFieldSubmited);
      this.m_InputFieldSelectable.Selected -= new Action<CustomSelectable>(this.OnInputFieldSelected);
      this.m_InputFieldSelectable.Deselected -= new Action<CustomSelectable>(this.OnInputFieldDeselected);
    }

    protected override void OnUpdate()
    {
      // The scrollbar auto-hide runs only while the panel is open.
      if (!this.IsActive)
        return;
      this.UpdateScrollBarVision();
    }

    private void UpdateScrollBarVision()
    {
      // Counts the time the scroll position has stayed the same. For example, after 0.5 s without
      // change the handle fades out; any movement resets the timer and it fades back in.
      if ((double) this.m_Scroll.verticalNormalizedPosition == this.m_LastScrollPosition)
        this.m_UnusedScrollTime += Time.deltaTime;
      else
        this.m_UnusedScrollTime = 0.0f;
      if (this.m_UnusedScrollTime >= 0.5 && !this.ScrollFaded)
        this.ScrollFaded = true;
      else if (this.m_UnusedScrollTime < 0.5 && this.ScrollFaded)
        this.ScrollFaded = false;
      this.m_LastScrollPosition = this.m_Scroll.verticalNormalizedPosition;
    }

    private void OnChatMessageReceived(ChatMessage msg)
    {
      this.CreateMessageInstance(msg);
    }

    private void OnScroll(Vector2 direction)
    {
      // Each scroll unit moves the scrollbar by 0.3; for example, y = 1 adds 0.3 to its value.
      this.m_Scroll.verticalScrollbar.value += direction.y * 0.3f;
    }

    private void CreateMessageInstance(ChatMessage msg, float lifeTime = -1f)
    {
      ChatMessageByPlayer chatMessageByPlayer = UnityEngine.Object.Instantiate<ChatMessageByPlayer>(this.m_ChatMessageByPlayer, this.m_MessagesRoot);
      chatMessageByPlayer.Init(this);
      // The line is marked as the viewer's own when the sender's UID matches this player's, both
      // compared as uint.
      chatMessageByPlayer.SetMessage(msg.SenderNickname, msg.SenderCharacter, msg.Message, (uint) msg.SenderUID == (uint) this.Player.UID, lifeTime);
      // Resets the scrollbar value to 0 after each new line is added.
      this.m_Scroll.verticalScrollbar.value = 0.0f;
    }

    private void CreateInfoMessageInstance(string msg, float lifeTime = -1f)
    {
      ChatMessageByPlayer chatMessageByPlayer = UnityEngine.Object.Instantiate<ChatMessageByPlayer>(this.m_ChatMessageByPlayer, this.m_MessagesRoot);
      chatMessageByPlayer.Init(this);
      chatMessageByPlayer.SetInfoMessage(msg);
      this.m_Scroll.verticalScrollbar.value = 0.0f;
    }

    private void OnInputFieldSubmited(CustomSelectable a)
    {
      this.m_InputField.ActivateInputField();
      this.MappingController.RegisterMapping(this.m_InputFieldMappings);
    }

    private void OnInputFieldSelected(CustomSelectable a)
    {
      this.m_InputField.interactable = true;
    }

    private void OnInputFieldDeselected(CustomSelectable a)
    {
      this.m_InputField.interactable = false;
    }

    private void OnInputAccept(InputKeyActionType type)
    {
      // Only the key-down edge acts; hold and release are ignored.
      if (type != InputKeyActionType.Down)
        return;
      if (string.IsNullOrEmpty(this.m_InputField.text))
      {
        this.IsActive = false;
      }
      else
      {
        // Text starting with '/' is never sent to other players. Unknown commands are just
        // cleared, and the panel closes.
        if (this.m_InputField.text[0] == '/')
        {
          // Splits on single spaces with empty parts kept, so "/unstuck  n" (two spaces) gives an
          // empty second word and hits the default branch.
          string[] strArray = this.m_InputField.text.Split(new string[1]
          {
            " "
          }, StringSplitOptions.None);
          if (strArray[0] == "/unstuck")
          {
            if (strArray.Length == 1)
              this.CreateInfoMessageInstance("/unstuck: wrong parameter. Use \"north\", \"east\", \"south\", \"west\" or just \"n\", \"e\", \"s\", \"w\"");
            else if (this.m_UnstuckLastUse + 5.0 > (double) Time.time)
            {
              this.CreateInfoMessageInstance("/unstuck: wait for a 5 seconds cooldown");
            }
            else
            {
              switch (strArray[1])
              {
                // Each direction lifts the player 0.5 up and moves 0.5 along a world axis: north
                // +z, east +x, south -z, west -x. Only a successful move restarts the cooldown.
                case "north":
                  this.CreateInfoMessageInstance("/unstuck north > Please send a screenshot of the place where you have stuck to support@gamestudio.example");
                  this.Player.transform.position += Vector3.up * 0.5f;
                  this.Player.transform.position += Vector3.forward * 0.5f;
                  this.m_UnstuckLastUse = Time.time;
                  break;
                case "n":
                  this.CreateInfoMessageInstance("/unstuck n > Please send a screenshot of the place where you have stuck to support@gamestudio.example");
                  this.Player.transform.position += Vector3.up * 0.5f;
                  this.Player.transform.position += Vector3.forward * 0.5f;
                  this.m_UnstuckLastUse = Time.time;
                  break;
                case "east":
                  this.CreateInfoMessageInstance("/unstuck east > Please send a screenshot of the place where you have stuck to support@gamestudio.example");
                  this.Player.transform.position += Vector3.up * 0.5f;
                  this.Player.transform.position += Vector3.right * 0.5f;
                  this.m_UnstuckLastUse = Time.time;
                  break;
                case "e":
                  this.CreateInfoMessageInstance("/unstuck e > Please send a screenshot of the place where you have stuck to support@gamestudio.example");
                  this.Player.transform.position += Vector3.up * 0.5f;
                  this.Player.transform.position += Vector3.right * 0.5f;
                  this.m_UnstuckLastUse = Time.time;
                  break;
                case "south":
                  this.CreateInfoMessageInstance("/unstuck south > Please send a screenshot of the place where you have stuck to support@gamestudio.example");
                  this.Player.transform.position += Vector3.up * 0.5f;
                  this.Player.transform.position += Vector3.back * 0.5f;
                  this.m_UnstuckLastUse = Time.time;
                  break;
                case "s":
                  this.CreateInfoMessageInstance("/unstuck s > Please send a screenshot of the place where you have stuck to support@gamestudio.example");
                  this.Player.transform.position += Vector3.up * 0.5f;
                  this.Player.transform.position += Vector3.back * 0.5f;
                  this.m_UnstuckLastUse = Time.time;
                  break;
                case "west":
                  this.CreateInfoMessageInstance("/unstuck west > Please send a screenshot of the place where you have stuck to support@gamestudio.example");
                  this.Player.transform.position += Vector3.up * 0.5f;
                  this.Player.transform.position += Vector3.left * 0.5f;
                  this.m_UnstuckLastUse = Time.time;
                  break;
                case "w":
                  this.CreateInfoMessageInstance("/unstuck w > Please send a screenshot of the place where you have stuck to support@gamestudio.example");
                  this.Player.transform.position += Vector3.up * 0.5f;
                  this.Player.transform.position += Vector3.left * 0.5f;
                  this.m_UnstuckLastUse = Time.time;
                  break;
                default:
                  this.CreateInfoMessageInstance("/unstuck: wrong parameter. Use \"north\", \"east\", \"south\", \"west\" or just \"n\", \"e\", \"s\", \"w\"");
                  break;
              }
            }
          }
          this.m_InputField.DeactivateInputField();
          this.m_InputField.text = string.Empty;
          this.IsActive = false;
        }
        else
        {
          // The text is only sent here; no local line is created, so it shows up only if
          // MessageReceived reports it.
          this.Locator.ChatController.SendChatMessageCmd(this.Player.UID, this.m_InputField.text);
          this.MappingController.UnregisterMapping(this.m_InputFieldMappings);
          this.m_InputField.DeactivateInputField();
          this.m_InputField.text = string.Empty;
          this.IsActive = false;
        }
      }
    }

    private void OnBack(InputKeyActionType type)
    {
      // Back is ignored while InventoryRoot.BlockMoveSelection is set.
      if (type != InputKeyActionType.Down || this.PlayerUIRoot.InventoryRoot.BlockMoveSelection)
        return;
      this.IsActive = false;
    }

    private void OnChat(InputKeyActionType type)
    {
      if (type != InputKeyActionType.Down)
        return;
      // The Chat key toggles the panel. It opens a closed panel, closes an open empty one, and
      // otherwise sends the typed text.
      if (!this.IsActive)
        this.IsActive = true;
      else if (this.m_InputField.text == string.Empty)
        this.IsActive = false;
      else
        this.OnInputAccept(InputKeyActionType.Down);
    }

    public void CloseChatTrhoughConsole()
    {
      this.IsActive = false;
    }

    /// <summary>
    /// Left empty, so selecting an element of this root does nothing extra.
    /// </summary>
    protected override void WasSelected(CustomSelectable s)
    {
    }
  }
}
