/*
 * Handles pointer enter and exit on a UI element. Entering clears waitingForDragEnd, while the
 * exit handler and OnDestroy have empty bodies.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SimpleAtRotBlocker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool setted, waitingForDragEnd;

    public void OnPointerEnter(PointerEventData eventData)
    {
        waitingForDragEnd = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    void OnDestroy()
    {
    }
}
