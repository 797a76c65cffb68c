/*
 * A menu entry that plays a click sound and raises Clicked. Open and Close slide its
 * RectTransform, or the first child's, horizontally between two inspector offsets and keep the
 * vertical position.
 */
using System;
using UnityEngine;

public class MenuLine : MonoBehaviour
{
    /// <summary>
    /// Starts with an empty handler, so Click can invoke it without a null check.
    /// </summary>
    public event Action Clicked = () => { };

    private RectTransform rectTransform;
    /// <summary>
    /// Resolved lazily on first use and then cached. It is the first child's RectTransform when
    /// offsetFirstChild is set and a child exists, otherwise this object's own. Later changes to
    /// offsetFirstChild do not change the cached choice.
    /// </summary>
    private RectTransform RectTransform => rectTransform == null ? rectTransform = offsetFirstChild && transform.childCount > 0 ? (RectTransform)transform.GetChild(0) : GetComponent<RectTransform>() : rectTransform;

    /// <summary>
    /// X position in open state; with the defaults, Open moves to -85 and Close back to 0.
    /// </summary>
    [SerializeField] private float openOffset = -85;
    [SerializeField] private float closedOffset = 0;
    [SerializeField] private bool offsetFirstChild = false;

    public void Click()
    {
        BackgroundSound.instance.PlaySound("MouseClick");
        Clicked();
    }

    public void Open()
    {
        RectTransform.anchoredPosition = new Vector2(openOffset, RectTransform.anchoredPosition.y);
        Debug.LogWarningFormat("Menu line {0} position is {1}", gameObject.name, RectTransform.anchoredPosition);
    }

    public void Close()
    {
        RectTransform.anchoredPosition = new Vector2(closedOffset, RectTransform.anchoredPosition.y);
        Debug.LogWarningFormat("Menu line {0} position is {1}", gameObject.name, RectTransform.anchoredPosition);
    }
}
