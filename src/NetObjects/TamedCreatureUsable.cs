/*
 * Lets players use items on a creature. A living creature with an owner accepts food that matches
 * its configured ration, plus a fixed set of healing items. Applying an item plays a sound, adds
 * each of the item's effects to the creature, takes one unit off the stack and sends any remainder
 * back to the sender. Plain use is always allowed, and the hint has empty text placed above the
 * creature.
 */
using UnityEngine;
using NewNetMsg;

namespace NetObjects {
    [RequireComponent(typeof(Creature))]
    public class TamedCreatureUsable : UsableCmd, IUsableWithItemHintOwner, ISimpleHintOwner
    {
        /// <summary>
        /// Selects which food list IsFood checks. A value other than Deer or Predator accepts no
        /// food.
        /// </summary>
        [SerializeField] private CreatureFoodRation m_FoodRation;

        protected Creature m_Creature;

        public event System.Action HintChanged;

        protected Creature Creature => m_Creature ?? (m_Creature = GetComponent<Creature>());

        /// <summary>
        /// The item hint shows only for a living creature that has an owner. Subclasses may
        /// override this.
        /// </summary>
        public virtual bool ShowUseWithItemHint => !Creature.Dead && Creature.HasOwner;

        public string HintText => "";

        public Vector3 HintOffset => Vector3.up * 1.5f;

        public Transform HintTransform => transform;

        public override bool CanBeUsedBy(Player sender)
        {
            return true;
        }

        /// <summary>
        /// The base check runs first, then the creature must be alive and owned, and the item must
        /// be food or a listed healing item.
        /// </summary>
        public override bool CanBeUsedWithItemBy(Player sender, Item item)
        {
            if (!base.CanBeUsedWithItemBy(sender, item))
                return false;

            return !Creature.Dead && Creature.HasOwner && IsRequiredItem(item);
        }

        /// <summary>
        /// This checks the item kind again but not whether the creature is alive or owned. With a
        /// stack of 3, one unit is used and 2 are sent back as an InvAddOrThrowCmd positioned one
        /// unit above the creature. With a stack of 1, nothing is sent back.
        /// </summary>
        public override void AuthPerformWithItem(KeyValueStorage.UID sender, Item item)
        {
            base.AuthPerformWithItem(sender, item);

            if (IsFood(item) || IsOtherUsableOnCreature(item)) {
                Creature.Sound.CmdPlay(SoundType.Ground, 10f);

                foreach (var effect in item.GetEffects()) {
                    Creature.CmdAddEffect(effect);
                }

                item.Count--;

                if (item.Count > 0) {
                    Player player = Locator.ObjectCreator.Get<Player>(sender);

                    if (player != null) {
                        player.Inventory.SendCommand(new InvAddOrThrowCmd {Item = item, DropPosition = transform.position + Vector3.up});
                    }
                }
            }
        }

        public virtual string UseWithItemText(Item item)
        {
            return IsFood(item) ? "Interface:Feed" : "Options:Controls:Use";
        }

        public virtual bool IsRequiredItem(Item item)
        {
            return IsFood(item) || IsOtherUsableOnCreature(item);
        }

        /// <summary>
        /// Exact ids are tried first, then substring matches. Deer also accepts any id containing
        /// "Salad", "Potato" or "Mushrooms", and Predator any id containing "Meat". A null item or
        /// an empty stack gives false.
        /// </summary>
        private bool IsFood(Item item)
        {
            if (item == null || item.Count <= 0)
                return false;

            switch (m_FoodRation)
            {
                case CreatureFoodRation.Deer:
                    switch (item.id)
                    {
                        case "Berries":
                        case "Cucumber":
                        case "Carrot":
                        case "GreenOnion":
                        case "RedPepper":
                        case "Melon":
                        case "DeerFood":
                            return true;
                    }

                    if (item.id.Contains("Salad") ||
                        item.id.Contains("Potato") ||
                        item.id.Contains("Mushrooms"))
                        return true;
                    break;
                case CreatureFoodRation.Predator:
                    switch (item.id)
                    {
                        case "Steak":
                        case "RoyalRoast":
                        case "WolfFood":
                            return true;
                    }

                    if (item.id.Contains("Meat"))
                        return true;
                    break;
            }

            return false;
        }
        
        /// <summary>
        /// A fixed id list that applies to every creature, whatever its ration. A null item or an
        /// empty stack gives false.
        /// </summary>
        private bool IsOtherUsableOnCreature(Item item)
        {
            if (item == null || item.Count <= 0)
                return false;

            switch (item.id)
            {
                case "HealingSalve2":
                case "HealingSalve2Anna":
                case "HealingSalve":
                case "HealingSalveAnna":
                case "AdrenalineSyringe":
                case "Adrenaline":
                case "Bandage":
                case "BandageAnna":
                case "Bandage2":
                case "Bandage2Anna":
                case "Medkit":
                case "WildAlaska":
                    return true;
            }

            return false;
        }
    }
}
