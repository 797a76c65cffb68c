/*
 * Reports progress as the satiety of the player's current creature rather than elapsed time, so a
 * satiety of 50 gives 0.5.
 */
using UnityEngine;

public class DomesticateCreatureEffect : Effect
{
    public override float Percent
    {
        get
        {
            if (m_Player == null)
                m_Player = m_Actor as Player;
            if (m_Creature == null && m_Player != null && m_Player.Creatures != null)
                m_Creature = m_Player.Creatures.Creature;

            if (m_Creature != null)
                m_Satiety = m_Creature.Satiety.value;

            // Returns 0 when the actor is not a player or has no valid creature, even if a satiety
            // was cached earlier.
            if (m_Player == null || m_Player.Creatures == null || (!m_Player.Creatures.HasValidCreature))
            {
                return 0;
            }
            return m_Satiety / 100;
        }
    }
    float m_Satiety = 0;
    Creature m_Creature;
    Player m_Player;
    public DomesticateCreatureEffect(EffectInfo info) : base(info)
    {
    }
}
