using UnityEngine;

public class HintWindow
{
    private string m_Id;
    private string m_WindowId;
    private Vector2 m_Pos;
    private Vector2 m_Anchor;
    private GameObject m_WindowPrefab;
    private GameObject m_Window;

    private bool m_IsActive = false;

    public bool isActive
    {
        get { return m_IsActive; }
    }

    public HintWindow(string p_Id, string p_WindowId, Vector2 p_Pos, Vector2 p_Anchor)
    {
        m_Id = p_Id;
        m_WindowId = p_WindowId;
        m_Pos = p_Pos;
        m_Anchor = p_Anchor;

        m_WindowPrefab = Resources.Load<GameObject>("Prefabs/UI/HintWindows/" + p_WindowId);
    }

    public void Show()
    {
        // Instantiates the loaded prefab when no live window exists, then positions and anchors it.
        if (m_Window == null)
            m_Window = UnityEngine.Object.Instantiate(m_WindowPrefab);
        m_Window.transform.localPosition = m_Pos;
        m_Window.transform.localScale = Vector3.one;

        RectTransform rt = m_Window.GetComponent<RectTransform>();
        // Setting both anchors to the same point keeps the window a fixed size placed relative to
        // that point.
        rt.anchorMax = m_Anchor;
        rt.anchorMin = m_Anchor;

        m_IsActive = true;
    }

    public void Hide()
    {
        // Destroys the instance; a later Show creates a new one from the prefab.
        UnityEngine.Object.Destroy(m_Window);

        m_IsActive = false;
    }
}
