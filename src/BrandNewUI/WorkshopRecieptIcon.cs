using UnityEngine;
using UnityEngine.UI;

namespace BrandNewUI
{
    /// <summary>
    /// A recipe in the workshop grid: its item icon, marked locked above the workshop level and
    /// short when the resources are missing.
    /// </summary>
    public class WorkshopRecieptIcon : CustomSelectable
    {
        [SerializeField]
        private Image m_Icon;

        [SerializeField]
        private GameObject m_Locked;

        [SerializeField]
        private GameObject m_NotEnoughResources;

        [SerializeField]
        private Highlighter m_Highlighter;

        public Reciept Reciept { get; private set; }

        public string RecieptId => Reciept.Id;

        public Highlighter RecieptHighlighter => m_Highlighter;

        /// <summary>
        /// With a workshop inventory, resources count from it and the player's inventory.
        /// </summary>
        public void Init(Reciept reciept, int workshopLevel, Player player, IInventory workshopInventory)
        {
            Reciept = reciept;
            m_Icon.sprite = Item.Icon(reciept.Id);
            m_Locked.SetActive(reciept.Level > workshopLevel);
            m_NotEnoughResources.SetActive(workshopInventory != null
                ? !player.CraftSystem.HasEnoughResources(reciept.Id, workshopInventory, player.Inventory)
                : !player.CraftSystem.HasEnoughResources(reciept.Id));
        }
    }
}
