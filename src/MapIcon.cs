/*
 * A map button whose look follows an active flag: white and interactable when active, grey and
 * non-interactable when not. It can also be hidden through its CanvasGroup. The pointer handlers
 * track whether the pointer is inside and whether a press started on this icon. On release they
 * restore the colour and play one of two sounds, chosen by the active state, only if the pointer
 * is still over the icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public CanvasGroup myCanvasGroup;
    public string myWindowID;
    public Image myIcon;
    public Text myKey;
    public Button myButton;

    private bool active;
    private bool pointerIn;
    private bool pressed;
    /// <summary>
    /// Tint shown while an active icon is held down.
    /// </summary>
    private Color pressedColor = new Color(0.9f, 0.9f, 0.9f);

    private void Start()
    {
        SetActive(true);
    }

    public void SetActive(bool _isActive)
    {
        if (_isActive)
        {
            active = true;
            myIcon.color = Color.white;
            myButton.interactable = true;
        }
        else
        {
            active = false;
            myIcon.color = new Color(0.5f, 0.5f, 0.5f);
            myButton.interactable = false;
        }
    }

    /// <summary>
    /// Hiding also deactivates the icon, so an invisible icon cannot be clicked. Showing it again
    /// makes it active.
    /// </summary>
    public void SetInvisible(bool _isInvisible)
    {
        SetActive(!_isInvisible);
        myCanvasGroup.alpha = _isInvisible ? 0 : 1;
    }

    public void OpenMap()
    {
        if(!active)
        {
            return;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerIn = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        pointerIn = false;
    }

    /// <summary>
    /// The press is recorded even when inactive, so that releasing still plays the refusal sound.
    /// The tint applies only to active icons.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        pressed = true;
        if (active)
        {
            myIcon.color = pressedColor;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release without a matching press on this icon does nothing.
        if (pressed)
        {
            pressed = false;
            if (active)
            {
                myIcon.color = Color.white;
                if (pointerIn)
                {
                    BackgroundSound.instance.PlaySound("MouseClick");
                }
            }
            else
            {
                if (pointerIn)
                {
                    BackgroundSound.instance.PlaySound("NoResources");
                }
            }
        }
    }
}
