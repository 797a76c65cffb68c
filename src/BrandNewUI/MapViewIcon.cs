/*
 * Draws one map marker under a given RectTransform, either as a point icon or as a tinted zone
 * area, with an optional distance label and quest title. Setup binds the icon and color storages
 * and the MapObjectData, then lays the marker out. UpdateView re-applies new data and position
 * later, and reparents only when the root changes. Both paths pick the icon or zone layout from
 * ViewType and switch the distance text on or off from the same condition. Each frame, OnUpdate
 * turns the direction arrow on the local player's own marker, and a coroutine makes domesticated
 * creatures that are low on satiety or health pulse.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
  public class MapViewIcon : SelectablePlayerUIBehaviour
  {
    public MapObjectData MapObjData { get; private set; }
    public bool IsMinimap { get; private set;}

    public MapObjectType Type
    {
      get { return MapObjData.Type; }
    }

    [SerializeField]
    private Image m_TargetImage;
    [SerializeField]
    private Image m_ZoneImage;
    [SerializeField]
    private Color m_SideQuestZoneColor;
    [SerializeField]
    private Color m_MainQuestZoneColor;

    [SerializeField]
    private Transform m_DirectionTransform;
    [SerializeField]
    private Image m_DirectionImage;

    [SerializeField]
    private Text m_DistanceText;
    private RectTransform m_DistanceRect;
    private RectTransform m_IconRect;

    [SerializeField]
    private GameObject m_DescriptionRoot;
    [SerializeField]
    private Text m_DescriptionText;
    public Vector3 LastObjectPosition;

    private float m_DistanceToPlayer;

    private RectTransform DistanceRect
    {
      get
      {
        // Falls back to the distance text's own transform when no rect is cached in the field.
        return m_DistanceRect ?? m_DistanceText.transform as RectTransform;
      }
    }

    private RectTransform IconRect
    {
      get
      {
        return m_IconRect ?? m_TargetImage.transform as RectTransform;
      }
    }

    public float DistanceToPlayer
    {
      get
      {
        return m_DistanceToPlayer;
      }
      set
      {
        // Compares whole meters, so small changes keep the old text: setting 12.9 after 12.3
        // returns early and leaves 12.3 stored.
        if((int)m_DistanceToPlayer == (int)value)
        {
          return;
        }

        m_DistanceToPlayer = value;
        m_DistanceText.text = (int)m_DistanceToPlayer + "m";

        if(m_DistanceText.enabled)
        {
          // Opacity comes from the distance just above 50 m and applies at once: 50 or less gives
          // 0, 50.4 gives 0.4, and 51 or more gives 1.
          m_DistanceText.CrossFadeAlpha(Mathf.Clamp01(m_DistanceToPlayer - 50), 0f, true);
        }
      }
    }

    public bool IsZone
    {
      get { return MapObjData.ViewType == MapObjectViewType.Zone || MapObjData.ViewType == MapObjectViewType.ZoneWithDistance; }
    }

    [SerializeField]
    private GameObject m_IconView;
    [SerializeField]
    private GameObject m_ZoneView;

    private MapIconStorage m_IconStorage;
    private PlayerColorStorage m_PlayerColorStorage;

    private string m_QuestID;

    private void SetAsIcon()
    {
      m_IconView.SetActive(true);
      m_ZoneView.SetActive(false);

      // Flips the label to the icon's left near the right screen edge. With a width of 1920 and
      // the icon at x = 1900, 1930 > 1920, so the text is anchored on the left and right-aligned
      // to grow leftward.
      if (IconRect.position.x + 30 > Screen.width)
      {
        SetDistanceTextAncor(new Vector2(0,0.5f));
        DistanceRect.pivot = new Vector2(1,0.5f);
        m_DistanceText.alignment = TextAnchor.MiddleRight;
      }
      else
      {
        SetDistanceTextAncor(new Vector2(1, 0.5f));
        DistanceRect.pivot = new Vector2(0, 0.5f);
        m_DistanceText.alignment = TextAnchor.MiddleLeft;
      }

      switch (MapObjData.Type)
      {
        case MapObjectType.MainQuest:
        case MapObjectType.SideQuest:
        case MapObjectType.CompletedQuest:
        case MapObjectType.MainQuestTask:
        case MapObjectType.SideQuestTask:

          // The title lookup and showing the description root run only when the quest id differs
          // from the cached m_QuestID.
          if(MapObjData.QuestID != m_QuestID)
          {
            string description = string.Format("Quest:{0}_title", MapObjData.QuestID).T();
            m_DescriptionText.text = " " + description.ToUpper() + " ";

            m_DescriptionRoot.SetActive(true);

            m_QuestID = MapObjData.QuestID;
          }
          break;
        default:
          m_DescriptionRoot.SetActive(false);
        break;
      }
    }

    private void Start()
    {
      // Paired with the removal in OnDestroy, so a destroyed marker stops getting language events.
      LocalizationSystem.GetInstance().LanguageChangedEvent += OnLanguageChanged;
    }

    private void OnDestroy()
    {
      LocalizationSystem.GetInstance().LanguageChangedEvent -= OnLanguageChanged;
    }

    private void OnLanguageChanged()
    {
      string temp = string.Format("Quest:{0}_title", MapObjData.QuestID).T();
      m_DescriptionText.text = " " + temp.ToUpper() + " ";
    }

    private void SetAsZone()
    {
      m_IconView.SetActive(false);
      m_ZoneView.SetActive(true);
      m_DescriptionText.enabled = false;
      // Zone markers center the distance label on the area instead of placing it beside an icon.
      SetDistanceTextAncor(new Vector2(0.5f, 0.5f));


      // Types other than main or side quests keep whatever zone color the image already has.
      switch (MapObjData.Type)
      {
        case MapObjectType.MainQuest:
        case MapObjectType.MainQuestTask:
          m_ZoneImage.color = m_MainQuestZoneColor;
          break;
        case MapObjectType.SideQuest:
        case MapObjectType.SideQuestTask:
          m_ZoneImage.color = m_SideQuestZoneColor;
          break;
      }
    }

    private void SetDistanceTextAncor(Vector2 anchor)
    {
      m_DistanceText.rectTransform.anchorMax = anchor;
      m_DistanceText.rectTransform.anchorMin = anchor;
      m_DistanceText.rectTransform.anchoredPosition = Vector2.zero;
    }

    public bool ShowDistance
    {
      get { return m_DistanceText.gameObject.activeSelf; }
      set { m_DistanceText.gameObject.SetActive(value);}
    }

    public void Setup(bool isMinimap
      , RectTransform root
      , MapObjectData data
      , Vector2 position
      , MapIconStorage iconStorage
      , Vector2 anchor
      , Vector2 size
      , PlayerColorStorage colorStorage
      , PlayerCharacter character = PlayerCharacter.None)
    {
      // The storages are bound first because UpdateImageIcon returns early while m_IconStorage is
      // null.
      m_IconStorage = iconStorage;
      m_PlayerColorStorage = colorStorage;

      MapObjData = data;
      IsMinimap = isMinimap;

      name = "Icon: " + MapObjData.ToString();

      RectTransform.SetParent(root);
      // Moves the marker to the end of its siblings so it draws above them.
      RectTransform.SetAsLastSibling();


      RectTransform.anchorMax = anchor;
      RectTransform.anchorMin = anchor;
      RectTransform.sizeDelta = size;

      RectTransform.localScale = Vector3.one;

      RectTransform.anchoredPosition = position;

      // The description stays hidden until the cursor enters the marker.
      m_DescriptionText.gameObject.SetActive(false);


      UpdateImageIcon(MapObjData.Type);

      if(data.Type == MapObjectType.CustomMark)
      {
        UpdateIconColor(character);
      }
      else if(data.Type == MapObjectType.DomesticatedCreature)
      {
        UpdateDomesticatedCreature();
      }
      else if(data.Type == MapObjectType.Player)
      {
        UpdateIconColor(data.UID);

        // Only the marker of the local player gets its direction arrow enabled.
        if(Player.UID == data.UID)
        {
          m_DirectionTransform.gameObject.SetActive(true);
        }
      }

      // ShowDistance toggles the label's GameObject, while the line at the end of the method
      // toggles the Text component. Both use the same ViewType test.
      ShowDistance = (data.ViewType == MapObjectViewType.IconClampedWithDistance
        || data.ViewType == MapObjectViewType.ZoneWithDistance);


      switch (data.ViewType)
      {
        case MapObjectViewType.IconMasked:
        case MapObjectViewType.IconClamped:
        case MapObjectViewType.IconClampedWithDistance:
          SetAsIcon();
          break;
        case MapObjectViewType.Zone:
        case MapObjectViewType.ZoneWithDistance:
          SetAsZone();
          break;
      }

      m_DistanceText.enabled = (data.ViewType == MapObjectViewType.IconClampedWithDistance
        || data.ViewType == MapObjectViewType.ZoneWithDistance);
    }

    public void UpdateView(RectTransform root
      , MapObjectData data
      , Vector2 position
      , MapIconStorage iconStorage
      , Vector2 anchor
      , Vector2 size
      , PlayerColorStorage colorStorage
      , PlayerCharacter character = PlayerCharacter.None)
    {
      MapObjData = data;

      // Parent, anchors, size and scale are reset only when the root changed. The position is
      // applied every time.
      if(!RectTransform.parent.Equals(root))
      {
        RectTransform.SetParent(root);

        RectTransform.anchorMax = anchor;
        RectTransform.anchorMin = anchor;
        RectTransform.sizeDelta = size;

        RectTransform.localScale = Vector3.one;
      }

      RectTransform.anchoredPosition = position;

      UpdateImageIcon(MapObjData.Type);

      // Unlike Setup, there is no Player branch here, so player marker colors are not applied
      // again.
      if(data.Type == MapObjectType.CustomMark)
      {
        UpdateIconColor(character);
      }

      if(data.Type == MapObjectType.DomesticatedCreature)
      {
        UpdateDomesticatedCreature();
      }

      ShowDistance = (data.ViewType == MapObjectViewType.IconClampedWithDistance
        || data.ViewType == MapObjectViewType.ZoneWithDistance);


      switch(data.ViewType)
      {
        case MapObjectViewType.IconMasked:
        case MapObjectViewType.IconClamped:
        case MapObjectViewType.IconClampedWithDistance:
          SetAsIcon();
          break;
        case MapObjectViewType.Zone:
        case MapObjectViewType.ZoneWithDistance:
          SetAsZone();
          break;
      }            

      m_DistanceText.enabled = (data.ViewType == MapObjectViewType.IconClampedWithDistance
          || data.ViewType == MapObjectViewType.ZoneWithDistance);
    }

    public void UpdateImageIcon(MapObjectType type)
    {
      if(m_IconStorage == null)
      {
        return;
      }

      m_TargetImage.sprite = m_IconStorage.GetObjectIcon(type);

      // Only hunting and domesticated creatures resize to the sprite's native size. Hunting
      // creatures are also tinted red, and other types keep their current color.
      switch(type)
      {
        case MapObjectType.HuntingCreature:
        m_TargetImage.color = Color.red;
        m_TargetImage.SetNativeSize();
        break;
      case MapObjectType.DomesticatedCreature:
        m_TargetImage.SetNativeSize();
        break;
      }
    }

    public void UpdateIconColor(KeyValueStorage.UID playerUID)
    {
      // Finds the character of the player with this UID in the replicated player list, then uses
      // the character-based overload.
      var playerCharacter = Locator.ObjectCreator.DirectorReplica.PlayerInfos.FirstOrDefault(i => i.PlayerUID== playerUID).PlayerCharacter;
      UpdateIconColor(playerCharacter);
    }

    public void UpdateIconColor(PlayerCharacter character)
    {
      if(m_PlayerColorStorage != null && character != PlayerCharacter.None)
      {
        // Brightens the player color by adding (0.3, 0.3, 0.3, 3). For example, (0.5, 0.2, 0.2, 1)
        // becomes (0.8, 0.5, 0.5, 4).
        m_TargetImage.color = m_PlayerColorStorage.GetColor(character) + new Color(0.1f, 0.1f,0.1f,1)*3;
        m_DirectionImage.color = m_PlayerColorStorage.GetColor(character) + new Color(0.1f, 0.1f, 0.1f, 1) * 3;
      }
    }

    /// <summary>
    /// Starts with an empty handler, so OnSubmit can raise the event without a null check.
    /// </summary>
    public event Action<MapViewIcon> Submited = (a) => {};


    public void SetClipRect(Rect rect, bool validRect)
    {
      m_TargetImage?.SetClipRect(rect, validRect);
      m_ZoneImage?.SetClipRect(rect, validRect);
      m_DirectionImage?.SetClipRect(rect, validRect);
      m_DistanceText?.SetClipRect(rect, validRect);
      m_DescriptionText?.SetClipRect(rect, validRect);
    }

    private void UpdateDomesticatedCreature()
    {
      var creature = Locator.ObjectCreator.Get<Creature>(MapObjData.UID);
      if (creature == null)
      {
        // A creature that can no longer be found is removed from the map controller, and no tint
        // or pulse is applied.
        Locator.ObjectCreator.MapController.UnregisterMapObeject(MapObjData.UID);
        return;
      }

      var owner = creature.Owner;
      if (owner != null && owner.UID != Player.UID) 
      {
        m_TargetImage.color = m_PlayerColorStorage.GetColor(owner.Character); 
      }

      // A value under 30 in either stat starts the pulse once. The running coroutine is kept in
      // m_PulseAnimation so it is not started twice.
      if (creature.Satiety.value < 30 || creature.Health.value < 30)
      {
        if(m_PulseAnimation != null)
        {
          return;
        }

        m_PulseAnimation = PulseAnimation();
        StartCoroutine(m_PulseAnimation);
      }
      else
      {
        if(m_PulseAnimation != null)
        {
          StopCoroutine(m_PulseAnimation);
          m_PulseAnimation = null;

          // After the pulse stops, alpha is set back to 1 so the icon is not left partly
          // transparent.
          m_PulseColor = m_TargetImage.color;
          m_PulseColor.a = 1f;
          m_TargetImage.color = m_PulseColor;
        }
      }
    }

    private IEnumerator m_PulseAnimation;
    private Color m_PulseColor;
    private IEnumerator PulseAnimation()
    {
      m_PulseColor = m_TargetImage.color;

      while(true)
      {
        // Alpha bounces between 0 and 1 over one second. The RGB is captured once at start, so
        // each frame writes that captured color back.
        m_PulseColor.a = Mathf.PingPong(Time.time * 2, 1);
        m_TargetImage.color = m_PulseColor;
        yield return null;
      }
    }

    protected override void OnUpdate()
    {
      base.OnUpdate();

      if(MapObjData == null || Player == null)
      {
        return;
      }

      if(MapObjData.Type == MapObjectType.Player)
        if(MapObjData.UID == Player.UID)
      {
          // Sets the arrow's Z angle to the negative player yaw, plus the camera rotation on the
          // minimap. A yaw of 90 on the full map gives -90.
          m_DirectionTransform.localEulerAngles = Vector3.zero.WithZ(
            -Player.transform.localEulerAngles.y + (IsMinimap ? PlayerUIRoot.CameraMovement.Rotation : 0));
      }
    }

    public void SetScale(Vector2 scale)
    {
      // Zones scale only their distance label so the area keeps its size, while icons scale the
      // whole marker.
      if(IsZone)
      {
        m_DistanceText.transform.localScale = scale;
      }
      else
      {
        transform.localScale = scale;
      }      
    }

    public override void OnSelect()
    {
    }

    public override void OnDeselect()
    {
    }

    public override void OnSubmit()
    {
      Submited(this);
    }

    public override void OnCursorEnter()
    {
      RectTransform.SetAsLastSibling();
      // Raises the hovered marker above its siblings so its description is not covered.
      m_DescriptionText.gameObject.SetActive(true);
    }

    public override void OnCursorExit()
    {
      m_DescriptionText.gameObject.SetActive(false);
    }

    public void OnDisable()
    {
      // Hides the description so it does not reappear open when the marker is enabled again.
      m_DescriptionText.gameObject.SetActive(false);
    }

    public void Destroy()
    {
      UnityEngine.Object.Destroy(gameObject);
    }
  }
}
