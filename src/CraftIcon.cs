using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Иконка объекта крафтинга. Хранит информацию об определённом типе окна крафтинга.
/// </summary>
public class CraftIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Идентификатор окна.
    /// </summary>
    public string myWindowID;


    /// <summary>
    /// Окно, создаваемое по нажатии на иконку.
    /// </summary>
    public GameObject craftWindow;


    /// <summary>
    /// Своя иконка.
    /// </summary>
    public Image myIcon;


    /// <summary>
    /// Своя кнопка.
    /// </summary>
    public Button myButton;


    /// <summary>
    /// Активна ли иконка.
    /// </summary>
    private bool active = true;


    /// <summary>
    /// Цвет иконки в обычном состоянии.
    /// </summary>
    private Color normalColor = new Color(1, 1, 1);


    /// <summary>
    /// Цвет иконки при нажатии мыши.
    /// </summary>
    private Color pressedColor = new Color(0.9f, 0.9f, 0.9f);


    /// <summary>
    /// Цвет неактивной иконки.
    /// </summary>
    private Color disabledColor = new Color(0.5f, 0.5f, 0.5f);


    /// <summary>
    /// Задержка между обновлениями.
    /// </summary>
    private WaitForSeconds waitUpdate = new WaitForSeconds(0.25f);

    
    /// <summary>
    /// Курсор находится над иконкой.
    /// </summary>
    private bool pointerIn = false;


    /// <summary>
    /// Нажата кнопка мыши.
    /// </summary>
    private bool pressed = false;


    /// <summary>
    /// При активации иконки.
    /// </summary>
    private void OnEnable()
    {
        // Because the field starts as true, this call returns at once unless the icon was
        // deactivated earlier.
        Active(true);
    }


    /// <summary>
    /// Активна или неактивна иконка.
    /// </summary>
    private void Active(bool active)
    {
        // Repeating the same state does nothing, so the icon colour and button state are only
        // written on a real change.
        if (this.active == active)
        {
            return;
        }

        this.active = active;

        if (active == true)
        {
            myIcon.color = normalColor;
            myButton.interactable = true;
        }
        else
        {
            myIcon.color = disabledColor;
            myButton.interactable = false;
        }
    }


    /// <summary>
    /// При нажатии на иконку создаётся окно крафтинга.
    /// </summary>
    public void InstantiateCraft()
    {
        if (active == true)
        {
            // The window is created at the origin with no parent, so its placement has to be
            // handled by the window itself.
            GameObject go = Instantiate(craftWindow, Vector3.zero, Quaternion.identity);
            go.transform.localScale = Vector3.one;
        }
    }


    /// <summary>
    /// Когда курсор навелся на иконку.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        pointerIn = true;
    }
    

    /// <summary>
    /// Когда курсор уходит с иконки.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        pointerIn = false;
    }


    /// <summary>
    /// Нажатие на иконку.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // The press is recorded even on an inactive icon, so releasing it can still play the "no
        // resources" sound.
        pressed = true;

        if (active == true)
        {
            myIcon.color = pressedColor;
        }
    }


    /// <summary>
    /// Отпускание кнопки на иконке.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        // A release is only handled after a press that began on this icon; a drag that started
        // elsewhere and ended here is ignored.
        if (pressed == true)
        {
            pressed = false;

            if (active == true)
            {
                myIcon.color = Color.white;

                // The sound plays only if the pointer is still over the icon on release, the same
                // as a completed click.
                if (pointerIn == true)
                {
                    BackgroundSound.instance.PlaySound("MouseClick", 0f);
                }
            }
            else
            {
                if (pointerIn == true)
                {
                    BackgroundSound.instance.PlaySound("NoResources", 0f);
                }
            }
        }
    }
}
