/*
 * Makes a UI element selectable, submittable and hover-aware, handing the actual selection to the
 * nearest CustomSelectableRoot among its parents. Pointer callbacks check Interactable, call
 * Select on the root, then raise Submited, ShiftSubmited or CtrlSubmited depending on held
 * modifier keys and click count. Enter and exit set CursorCovered and raise the cursor events. A
 * left press darkens m_MainGraphic, and OnPointerUp or Update restores it through the shared
 * m_PointerWasDown flag. Changes to the local interactable flag are shown by fading or swapping
 * materials on the cached Graphics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrandNewUI
{
  [DisallowMultipleComponent]
  public class CustomSelectable : 
    MonoBehaviour,
    IPointerClickHandler,
    IEventSystemHandler,
    IPointerEnterHandler,
    IPointerExitHandler,
    IPointerDownHandler,
    IPointerUpHandler
  {
    [SerializeField]
    private CustomSelectable.InteractableVisualsMode m_InteractableVisualsMode;
    [SerializeField]
    private Material m_NonInteractableMaterial;
    [SerializeField]
    private MaskableGraphic[] m_Graphics;
    [SerializeField]
    private Graphic m_MainGraphic;
    [HideInInspector]
    public bool PlaySoundOnSubmit = true;
    private Color m_DefaultColor;
    private bool m_PointerWasDown;
    [SerializeField]
    private bool m_Interactable = true;
    [SerializeField]
    private bool m_DoubleClickToSubmit = true;
    [SerializeField]
    private CustomSelectable.MouseButtonId m_MouseButtonClickToSubmit = CustomSelectable.MouseButtonId.LeftClick;
    [SerializeField]
    private bool m_CanBeSelectedByRoot = true;
    private CustomSelectableRoot m_Root;

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check even when
    /// nobody has subscribed.
    /// </summary>
    public event Action<CustomSelectable> Selected = a => {};

    public event Action<CustomSelectable> Submited = a => {};

    public event Action<CustomSelectable> Deselected = a => {};

    public event Action<CustomSelectable> CursorEntered = a => {};

    public event Action<CustomSelectable> CursorExited = a => {};

    public event Action<CustomSelectable, bool> InteractableStateChanged = (a, b) => {};

    public bool IsSelected { get; private set; }

    public bool CursorCovered { get; private set; }

    public bool Interactable
    {
      // The effective state also needs a parent root that exists and is itself interactable, so
      // with no root this reads false even when the local flag is true.
      get => this.m_Interactable && this.Root != null && this.Root.Interactable;
      set
      {
        // Assigning the current value again raises no event and does not restart the fade; the
        // event that follows carries only the local flag.
        if (this.m_Interactable == value)
          return;
        this.m_Interactable = value;
        this.InteractableStateChanged(this, this.m_Interactable);
        this.UpdateGraphics();
      }
    }

    protected virtual void UpdateGraphics(bool onEnable = false)
    {
      // Visuals follow only the local m_Interactable flag, so a root turning non-interactable does
      // not dim this element.
      switch (this.m_InteractableVisualsMode)
      {
        case CustomSelectable.InteractableVisualsMode.None:
          break;
        case CustomSelectable.InteractableVisualsMode.Default:
          // A non-interactable element fades to 20% alpha over 0.25 seconds; on enable the fade is
          // instant.
          this.CrossFadeAlpha(this.m_Interactable ? 1f : 0.2f, onEnable ? 0.0f : 0.25f);
          break;
        case CustomSelectable.InteractableVisualsMode.ChangeMaterial:
          this.ChangeMaterial(this.m_Interactable ? null : this.m_NonInteractableMaterial);
          break;
      }
    }

    public virtual void CrossFadeAlpha(float value, float duration)
    {
      foreach (Graphic graphics in this.Graphics)
        graphics.CrossFadeAlpha(value, duration, true);
    }

    protected virtual void ChangeMaterial(Material targetMaterial)
    {
      if (targetMaterial == null)
      {
        targetMaterial = Graphic.defaultGraphicMaterial;
        Debug.LogWarning((object) "Target material is null, using default ui material");
      }
      foreach (Graphic graphics in this.Graphics)
        graphics.material = targetMaterial;
    }

    public bool CanBeSelectedByRoot => this.m_CanBeSelectedByRoot;

    public RectTransform RectTransform => (RectTransform) this.transform;

    public virtual MaskableGraphic[] Graphics
    {
      get
      {
        // A non-empty serialized array is used as is. A null or empty one triggers a search of all
        // children, inactive ones included, and the result is cached. If that search finds
        // nothing, the empty array is stored and the search runs again on the next access.
        if (this.m_Graphics != null && this.m_Graphics.Any<MaskableGraphic>())
          return this.m_Graphics;
        return this.m_Graphics = this.GetComponentsInChildren<MaskableGraphic>(true);
      }
    }

    public virtual void OnSelect()
    {
      this.IsSelected = true;
      this.Selected(this);
    }

    public virtual void OnDeselect()
    {
      this.IsSelected = false;
      this.Deselected(this);
    }

    protected virtual void OnCursorEnter()
    {
      this.CursorCovered = true;
      this.CursorEntered(this);
    }

    protected virtual void OnCursorExit()
    {
      this.CursorCovered = false;
      this.CursorExited(this);
    }

    public virtual void Submit()
    {
      if (!this.Interactable)
        return;
      if (this.PlaySoundOnSubmit)
        Singleton<AudioSystem>.GetInstance().PlayOverlaySound("click", false);
      this.Submited(this);
    }

    public virtual void ShiftSubmit()
    {
      if (!this.Interactable)
        return;
      if (this.PlaySoundOnSubmit)
        Singleton<AudioSystem>.GetInstance().PlayOverlaySound("click", false);
      this.ShiftSubmited(this);
    }

    public virtual void CtrlSubmit()
    {
      if (!this.Interactable)
        return;
      if (this.PlaySoundOnSubmit)
        Singleton<AudioSystem>.GetInstance().PlayOverlaySound("click", false);
      this.CtrlSubmited(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
      // Unity's standalone input module gives mouse pointers ids -1, -2 and -3 for left, right and
      // middle, matching MouseButtonId, so other buttons and touches are ignored.
      if (eventData.pointerId != (int) this.m_MouseButtonClickToSubmit)
        return;
      // A non-interactable element can still be selected when the root allows it, but every Submit
      // variant checks Interactable again and raises nothing.
      if (!this.Interactable && !this.Root.SelectNotInteractable)
        return;
      this.Select();
      // Left Shift wins over Left Control, and both submit on a single click whatever
      // m_DoubleClickToSubmit says.
      if (Input.GetKey(KeyCode.LeftShift))
      {
        this.ShiftSubmit();
      }
      else
      {
        if (Input.GetKey(KeyCode.LeftControl))
        {
          this.CtrlSubmit();
          return;
        }
        if (!this.m_DoubleClickToSubmit)
        {
          this.Submit();
          return;
        }
        // With double-click submission the first click only selects. A second click inside the
        // event system's double-click window arrives with clickCount 2 and submits.
        if (eventData.clickCount < 2)
          return;
        this.Submit();
      }
    }

    public event Action<CustomSelectable> ShiftSubmited = a => {};

    public event Action<CustomSelectable> CtrlSubmited = a => {};

    public void OnPointerEnter(PointerEventData eventData)
    {
      if (!this.Interactable && !this.Root.SelectNotInteractable)
        return;
      this.OnCursorEnter();
    }

    public void OnPointerExit(PointerEventData eventData) => this.OnCursorExit();

    public void OnPointerDown(PointerEventData eventData)
    {
      // Only a left press darkens the graphic, and only once per press. The color is saved first
      // so it can be restored exactly: white (1,1,1,1) becomes (0.7,0.7,0.7,1), and alpha is kept.
      if (!this.Interactable || this.m_PointerWasDown || this.m_MainGraphic == null || eventData.pointerId != -1)
        return;
      this.m_DefaultColor = this.m_MainGraphic.color;
      this.m_PointerWasDown = true;
      this.m_MainGraphic.color = this.m_DefaultColor - new Color(0.3f, 0.3f, 0.3f, 0.0f);
    }

    private void Update()
    {
      // Restores the color once the left button is no longer held, even when OnPointerUp returned
      // early because the element became non-interactable during the press.
      if (!this.m_PointerWasDown || this.m_MainGraphic == null || Input.GetMouseButton(0))
        return;
      this.m_MainGraphic.color = this.m_DefaultColor;
      this.m_PointerWasDown = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      if (!this.Interactable || !(this.m_MainGraphic != null) || !this.m_PointerWasDown || eventData.pointerId != -1)
        return;
      this.m_MainGraphic.color = this.m_DefaultColor;
      this.m_PointerWasDown = false;
    }

    protected virtual void OnEnable()
    {
      this.UpdateGraphics(true);
      // If the element was disabled mid-press, the saved color is put back here; m_PointerWasDown
      // stays set until Update or OnPointerUp clears it.
      if (!(this.m_MainGraphic != null) || !this.m_PointerWasDown)
        return;
      this.m_MainGraphic.color = this.m_DefaultColor;
    }

    protected CustomSelectableRoot Root
    {
      get
      {
        // Unity's null comparison treats a destroyed root as null, so the lookup runs again.
        // GetComponentsInParent lists this object first and then its ancestors, active or not, so
        // FirstOrDefault picks the nearest root.
        if (!(this.m_Root == null))
          return this.m_Root;
        return this.m_Root = this.GetComponentsInParent<CustomSelectableRoot>(true).FirstOrDefault<CustomSelectableRoot>();
      }
    }

    public void Select(bool bruteForceSelect = false, bool playSound = true)
    {
      // Selection always goes through the root; without one, this throws instead of doing nothing.
      if (this.Root == null)
        throw new NullReferenceException($"Selectable {this.gameObject.name} has no root object");
      this.Root.Select(this, bruteForceSelect, playSound);
    }

    public void RequestRebuild()
    {
      if (this.Root == null)
        throw new NullReferenceException($"Selectable {this.gameObject.name} has no root object");
      this.Root.Rebuild();
    }

    private enum InteractableVisualsMode
    {
      None = -1,
      Default = 0,
      ChangeMaterial = 1,
    }

    private enum MouseButtonId
    {
      LeftClick = -1,
      RightClick = -2,
      CenterClick = -3,
    }
  }
}
