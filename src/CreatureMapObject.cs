/*
 * Publishes a creature on the map: update data takes the creature's own position, and visibility
 * depends on whether it is hunting a player, owned, or wild.
 */
using UnityEngine;

public class CreatureMapObject : MapObject
{
    private Creature m_Creature;

    private Creature Creature
    {
        get
        {
            // Resolved from the same GameObject on first use, then cached.
            return this.m_Creature ?? (this.m_Creature = this.GetComponent<Creature>());
        }
    }

    protected override MapObjectData CreateUpdateData()
    {
        return new MapObjectData()
        {
            UID = this.UID,
            Type = this.MapObjectType,
            ViewType = this.MapObjectViewType,
            TileDependency = this.MapObjectTileDependency,
            Position = this.Creature.Position,
            TileCode = this.Identity.TileCode
        };
    }

    protected override bool HaveToShow
    {
        get
        {
            // Side effect: every read rewrites MapObjectType, with hunting a player taking
            // priority over having an owner; wild creatures stay hidden.
            if (this.Creature.IsInHunstState && this.Creature.Target != null && Locator.ObjectCreator.Get<Player>(this.Creature.Target.uid) != null)
                this.MapObjectType = MapObjectType.HuntingCreature;
            else if (this.Creature.HasOwner)
                this.MapObjectType = MapObjectType.DomesticatedCreature;
            else
                this.MapObjectType = MapObjectType.Creature;
            return this.MapObjectType == MapObjectType.HuntingCreature || this.MapObjectType == MapObjectType.DomesticatedCreature;
        }
    }
}
