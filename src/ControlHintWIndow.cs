using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Менеджер отображения подсказок нажатия определённых кнопок.
/// </summary>
public class ControlHintWindow : MonoBehaviour
{
    /// <summary>
    /// Объект, из которого создаётся подсказка.
    /// </summary>
    public Text hintObject;


    /// <summary>
    /// Строка-идентификатор подсказки.
    /// </summary>
    public string myID = "controlhint";

    /// <summary>
    /// Блокировка хождения в конфликте.
    /// </summary>
    private bool isBlockMoving = true;


    /// <summary>
    /// Инициализация подсказки.
    /// </summary>
    private void Start()
    {
        // The standing-up hint is shown on start; the shooting hint only appears when SetHints is
        // called with _shoot set.
        SetHints(true, false);
    }


    /// <summary>
    /// Установка блокировки хождения в конфликте.
    /// </summary>
    public void SetBlockMoving(bool _isBlockMoving)
    {
        isBlockMoving = _isBlockMoving;
    }


    /// <summary>
    /// Установка подсказок.
    /// </summary>
    public void SetHints(bool _standup, bool _shoot)
    {
        if (_standup)
        {
            // Each call adds a new hint object and never removes the earlier ones, so repeated
            // calls stack duplicate lines.
            Text hintText = Instantiate(hintObject, Vector3.zero, Quaternion.identity);
            hintText.transform.SetParent(transform, false);
            hintText.transform.localScale = Vector3.one;
            hintText.text = StringExtention.T("Dialog:S12HomeSweetHome:StandUp");
            // The "[escape]" placeholder is replaced before upper-casing, so it has to match in
            // its lower-case form.
            hintText.text = hintText.text.Replace("[escape]", "ESCAPE").ToUpper();
        }

        if (_shoot)
        {
            Text hintText = Instantiate(hintObject, Vector3.zero, Quaternion.identity);
            hintText.transform.SetParent(transform, false);
            hintText.transform.localScale = Vector3.one;
            hintText.text = "L.MOUSE - SHOOT";
        }
    }


    /// <summary>
    /// Закрыть окно по нажатии на кнопку.
    /// </summary>
    public void CloseWindowButton()
    {
        BackgroundSound.instance.PlaySound("MouseClick", 0f);
    }
    

    /// <summary>
    /// Закрытие окна.
    /// </summary>
    public void CloseWindow(string _id)
    {
        // Only a close request carrying this window's own ID destroys it; requests for other IDs
        // are ignored.
        if (_id == myID)
        { 
            Destroy(gameObject);
        }
    }
}
