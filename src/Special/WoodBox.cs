/*
 * A wooden box terminal that drops an item when opened. On the authority side, performing Active
 * throws one item of the configured ID at the spawn point, passing this terminal's UID, and then
 * sets the state to NonActive. Start caches the Animator that both visual handlers need to fire
 * the Open trigger. Only the active handler plays the door sound.
 */
using UnityEngine;
using BrandNewUI;
using NetObjects;
using QuestSys;

namespace Special
{
    public class WoodBox : Terminal
    {
        [Header("This terminal")]
        [SerializeField] private string item;
        [SerializeField] private Transform itemSpawnPoint;

        private Animator m_Animator;

        protected override void Start()
        {
            base.Start();
            m_Animator = GetComponent<Animator>();
        }

        protected override void AuthPerformActive(KeyValueStorage.UID sender)
        {
            base.AuthPerformActive(sender);

            ItemModel<ItemModelData>.Throw(Locator.ObjectCreator, new Item(item, 1), itemSpawnPoint.position, Quaternion.identity, UID, true, Vector3.zero);
            
            AuthSetState(TerminalState.NonActive);
        }

        protected override void VisualPerformActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformActive(sender);
            m_Animator.SetTrigger("Open");
            Sound.CmdPlay("DoorOpen", 10f);
        }

        protected override void VisualPerformNonActive(KeyValueStorage.UID sender)
        {
            base.VisualPerformNonActive(sender); 
            m_Animator.SetTrigger("Open");
        }
    }
}
