/*
 * Caches a label's RectTransform and the first Text found on it or its children in Awake, so
 * CoordinatesPanel can resize and relabel it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Coordinate : MonoBehaviour
{
    private RectTransform m_rectTransform;
    private Text m_text;

    public RectTransform CoordRectTransform
    {
        get { return m_rectTransform; }
    }

    public Text CoordText
    {
        get { return m_text; }
    }

    private void Awake()
    {
        m_rectTransform = GetComponent<RectTransform>();
        m_text = GetComponentInChildren<Text>();
    }
}
