/*
 * Unity component whose inspector-set fields hold two text labels, an OK button, and a flag for
 * closing after an item is given.
 */
using BrandNewUI;
using UnityEngine;
using UnityEngine.UI;
using QuestSys;

namespace QuestSys.UI
{    
    public class TaskItemTakerWindow : MonoBehaviour
    {
        [SerializeField] private Text RequiredItemDescription;
        [SerializeField] private Text Description;
        [SerializeField] private Button okButton;

        [SerializeField] private bool CloseAfterGiveItem = true;
    }
}
