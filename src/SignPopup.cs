/*
 * Shows a hint popup with a sign building's custom name when the pointer enters, or "..." when the
 * name is null or empty, and hides it on exit. The BuildingHintCreator is fetched lazily on first
 * use, while the Building is read in Start.
 */
using UnityEngine;
using BrandNewUI;

public class SignPopup : MonoBehaviour
{
    [SerializeField]
    private string DefaultText = "...";

    private Building m_Sign;
    private BuildingHintCreator m_HintCreator;
    private BuildingHintCreator HintCreator
    {
        get
        {
            if (m_HintCreator == null)
                m_HintCreator = GetComponent<BuildingHintCreator>();
            return m_HintCreator;
        }
    }

    void Start()
    {
        m_Sign = GetComponent<Building>();
    }

    public void MouseEnter()
    {
        // A popup that is already open is left as it is.
        if (!HintCreator.PopupIsActive)
        {
            string text = "...";

            if (!string.IsNullOrEmpty(m_Sign.CustomName))
            {
                text = m_Sign.CustomName;
            }

            HintCreator.ShowPopup(text, 105f);
        }
    }

    public void MouseExit()
    {
        HintCreator.HidePopup();
    }
}
