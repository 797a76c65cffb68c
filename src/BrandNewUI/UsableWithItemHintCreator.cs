/*
 * Extends the simple owner-driven hint with a second line about using the player's active
 * inventory item on the target. Besides the owner's HintChanged event, it listens to inventory
 * slot activation and slot changes, and any of them redraws the whole hint.
 */
using System;

namespace BrandNewUI {
    /// <summary>
    /// A class for creating and updating UIHints for a given <see cref="IUsableWithItemHintOwner"/>. Listens to <see cref="IUsableWithItemHintOwner"/> events.
    /// </summary>
    public class UsableWithItemHintCreator : SimpleHintCreator<IUsableWithItemHintOwner, HintForUsableWithItem> {
        protected override void OnInit() {
            base.OnInit();
            Player.Inventory.SlotActivated += OnInvSlotChangedOrActivated;
            Player.Inventory.SlotChanged += OnInvSlotChangedOrActivated;
        }
        protected override void OnUninit() {
            base.OnUninit();
            Player.Inventory.SlotActivated -= OnInvSlotChangedOrActivated;
            Player.Inventory.SlotChanged -= OnInvSlotChangedOrActivated;
        }
        public override void UpdateHintContent(string text = null, bool animated = true) {
            // The base text update is always animated. The animated argument only reaches the item
            // fade below.
            base.UpdateHintContent(text: text, animated: true);
            if (Hint != null) {
                var currentItem = Player.Inventory.Active;
                Hint.SetUseWithItemText(text:Target.UseWithItemText(item:currentItem).T().ToUpper());
                Hint.SetUseWithItemHintActive(Target.ShowUseWithItemHint);
                // The item part is unfaded only when an item is held and the target accepts it, so
                // empty hands keep it faded.
                Hint.SetUseWithItemHintUnfaded(unfaded:currentItem != null && Target.IsRequiredItem(item:currentItem), animated:animated);
                Hint.kostyl_SetUseHintRootActive(!(Target is NetObjects.TamedCreatureUsable));
            }
        }

        private void OnInvSlotChangedOrActivated(int _slot) {
            UpdateHintContent(text: null, animated: true);
        }
    }
}
