/*
 * Fills the loading-screen tip with a random localized tip. When a MappingController is given,
 * four key tokens are replaced with the bold hint text for the bound key; blank mode hides the
 * icon and clears the text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BrandNewUI;

public class LoadingTips : MonoBehaviour {
    public Text tipText;

    public Image tipIcon;

    public int tipsCount;

    private int curTip;

    public void Init(bool isBlank, MappingController mappingController)
    {
        if (isBlank)
        {
            this.tipIcon.GetComponent<Image>().enabled = false;
            this.tipText.text = string.Empty;
            return;
        }
        // The upper bound of the integer Range is exclusive, so tipsCount 12 gives a tip from 1 to
        // 12.
        this.curTip = UnityEngine.Random.Range(1, this.tipsCount + 1);
        string text;
        // Pads to two digits, so 7 gives "Tip:07" and 12 gives "Tip:12".
        if (this.curTip < 10)
        {
            text = "Tip:0" + this.curTip.ToString();
        }
        else
        {
            text = "Tip:" + this.curTip.ToString();
        }
        text = text.T();
        // Without a controller, the bracketed tokens are left in the text as written.
        if (mappingController != null)
        {
            text = text.Replace("[RotateLeft]", "<b>" + mappingController.GetHintText(InputAction.RotateLeft) + "</b>");
            text = text.Replace("[RotateRight]", "<b>" + mappingController.GetHintText(InputAction.RotateRight) + "</b>");
            text = text.Replace("[Map]", "<b>" + mappingController.GetHintText(InputAction.Map) + "</b>");
            text = text.Replace("[Chat]", "<b>" + mappingController.GetHintText(InputAction.Chat) + "</b>");
        }
        this.tipText.text = text;
    }
}
