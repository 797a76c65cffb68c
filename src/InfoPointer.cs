/*
 * Raises the UI element under the pointer above its siblings and shows its optional info panel
 * while hovered. On exit it hides the panel and puts the element back at the sibling index it had
 * before.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InfoPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private RectTransform m_rectTransform;
    private GameObject m_InfoPanel;
    private int prevIndex;

    public GameObject infoPanel
    {
        get => m_InfoPanel;
        set => m_InfoPanel = value;
    }

    /// <summary>
    /// The RectTransform is cached once here and used by both pointer handlers.
    /// </summary>
    private void Awake()
    {
        m_rectTransform = gameObject.GetComponent<RectTransform>();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (m_InfoPanel != null)
        {
            m_InfoPanel.gameObject.SetActive(true);
        }

        // The old index must be saved before SetAsLastSibling changes it. For example, an element
        // at index 2 of 5 moves to 4 and goes back to 2 on exit.
        prevIndex = m_rectTransform.GetSiblingIndex();
        m_rectTransform.SetAsLastSibling();
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        if (m_InfoPanel != null)
        {
            m_InfoPanel.gameObject.SetActive(false);
        }

        m_rectTransform.SetSiblingIndex(prevIndex);
    }
}
