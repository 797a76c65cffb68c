using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Иконка компонента крафта.
/// </summary>
public class ReceiptItem : MonoBehaviour
{
    /// <summary>
    /// Идентификатор объекта для крафта.
    /// </summary>
    public string id { get; private set; }


    /// <summary>
    /// Иконка предмета.
    /// </summary>
    public Image icon;


    /// <summary>
    /// Счётчик объекта.
    /// </summary>
    public Text count;


    /// <summary>
    /// Подготовка и вывод информации о предмете.
    /// </summary>
    public bool Init(Item item, IInventory inventory)
    {
        // Иконка.
        id = item.id;
        // The counter shows "have / need", for example "2 / 3", and is shown in red when the
        // player has fewer than needed.
        icon.sprite = Item.Icon(id);

        // Проверка на наличие.
        int countInInventory = inventory.CountTotal(item.id);

        count.text = countInInventory.ToString() + " / " + item.Count.ToString();

        if (countInInventory < (int)item.Count)
        {
            count.color = Singleton<ColorSystem>.GetInstance().GetColor("red");
        }
        else
        {
            count.color = Color.white;
        }

        // Returns true only when the inventory has enough of this component.
        return countInInventory >= (int)item.Count;
    }

}
