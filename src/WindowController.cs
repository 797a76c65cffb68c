/*
 * Exposes four serialized HUD icon references through read-only properties and switches parts of
 * them by game state. SetDeath disables the craft icon's button while dead and re-enables it
 * otherwise, and SetStart shows the journal and map icons.
 */
using UnityEngine;

public class WindowController : MonoBehaviour {
    [SerializeField]
    private CraftIcon craftIcon;
    [SerializeField]
    private JournalIcon journalIcon;
    [SerializeField]
    private MapIcon mapIcon;
    [SerializeField]
    private BackpackIcon backpackIcon;

    public CraftIcon GetCraftIcon
    {
        get
        {
            return craftIcon;
        }
    }

    public JournalIcon GetJournalIcon
    {
        get
        {
            return journalIcon;
        }
    }

    public MapIcon GetMapIcon
    {
        get
        {
            return mapIcon;
        }
    }

    public BackpackIcon GetBackpackIcon
    {
        get
        {
            return backpackIcon;
        }
    }

    public void SetDeath(bool _isDeath)
    {
        if (_isDeath)
        {
            GetCraftIcon.myButton.interactable = false;
        }

        else
        {
            GetCraftIcon.myButton.interactable = true;
        }
    }

    public void SetStart()
    {
        GetJournalIcon.SetActive(true);
        GetMapIcon.SetActive(true);
    }
}
