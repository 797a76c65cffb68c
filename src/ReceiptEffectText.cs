using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Иконка эффекта крафта.
/// </summary>
public class ReceiptEffectText : MonoBehaviour
{
    /// <summary>
    /// Текст эффекта.
    /// </summary>
    public Text effectName;
}
