/*
 * On Awake, finds the sibling SelectablePlayerUIBehaviour and subscribes CompleteStep to its
 * selectable's Submited event.
 */
using BrandNewUI;
using UnityEngine;

public class ClickBuildTutorialButton : MonoBehaviour
{ 
    private SelectablePlayerUIBehaviour m_Selectable;
    void Awake()
    {  
        m_Selectable = GetComponent<SelectablePlayerUIBehaviour>(); 
        m_Selectable.Selectable.Submited += CompleteStep;
    }

    void CompleteStep(CustomSelectable customSelectable)
    { 
    }
}
