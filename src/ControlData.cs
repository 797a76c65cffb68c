/*
 * Network data record for movement control: a move vector, per-blocker move and attack
 * permissions, and a rotation lock. The constructor builds the wrapper list that GetWrappers hands
 * to the base class, pairing each field's setter and getter with a name. The blocker dictionaries
 * pass through filtering properties, so only some keys are written.
 */
using System.Collections.Generic;
using NetObjects;
using Transport;
using UnityEngine;

public class ControlData : NetDataAuto
{
    public override NetDataType DataType
    {
        get { return NetDataType.Control; }
    }

    private readonly List<IWrapper> m_Wrappers;

    protected override List<IWrapper> GetWrappers()
    {
        return m_Wrappers;
    }

    public Vector3 MoveVector;
    public Dictionary<MoveBlocker, bool> CanMove = new Dictionary<MoveBlocker, bool>();
    public Dictionary<AttackBlocker, bool> CanAttack = new Dictionary<AttackBlocker, bool>();
    public bool BlockRotation;

    private Dictionary<MoveBlocker, bool> m_CanMoveSerialized = new Dictionary<MoveBlocker, bool>();
    private Dictionary<AttackBlocker, bool> m_CanAttackSerialized = new Dictionary<AttackBlocker, bool>();

    private Dictionary<MoveBlocker, bool> CanMoveSerialized
    {
        get
        {
            // Clears and refills one reused dictionary on every read, keeping only Stun,
            // InBuilding and Ending, the same keys BlockerExtensions lists; a caller holding an
            // earlier result sees it change.
            m_CanMoveSerialized.Clear();
            foreach (var pair in CanMove)
            {
                if (pair.Key == MoveBlocker.Stun || pair.Key == MoveBlocker.InBuilding || pair.Key == MoveBlocker.Ending)
                {
                    m_CanMoveSerialized[pair.Key] = pair.Value;
                }
            }
            return m_CanMoveSerialized;
        }
        // Replaces CanMove with the given dictionary itself, so entries for keys filtered out on
        // the sending side are gone afterwards.
        set { CanMove = value; }
    }

    private Dictionary<AttackBlocker, bool> CanAttackSerialized
    {
        get
        {
            // Same filtering and reuse as CanMoveSerialized, over attack blockers.
            m_CanAttackSerialized.Clear();
            foreach (var pair in CanAttack)
            {
                if (pair.Key == AttackBlocker.Stun || pair.Key == AttackBlocker.InBuilding || pair.Key == AttackBlocker.Ending)
                {
                    m_CanAttackSerialized[pair.Key] = pair.Value;
                }
            }
            return m_CanAttackSerialized;
        }
        set { CanAttack = value; }
    }

    public ControlData()
    {
        // Dictionaries are written as a key cast to one byte and a bool value, so blocker enum
        // values must fit in 0 to 255; the names given are CanMove and CanAttack, not the filtered
        // property names.
        m_Wrappers = new List<IWrapper>()
        {
            new Vector3Wrapper(v => MoveVector = v, () => MoveVector, nameof(MoveVector)),
            new DictionaryWrapper<MoveBlocker, bool>(
                d => CanMoveSerialized = d, () => CanMoveSerialized, nameof(CanMove),
                r => (MoveBlocker)r.ReadByte(), r => r.ReadBoolean(),
                (w, i) => w.Write((byte)i), (w, i) => w.Write(i)
                ),
            new DictionaryWrapper<AttackBlocker, bool>(
                d => CanAttackSerialized = d, () => CanAttackSerialized, nameof(CanAttack),
                r => (AttackBlocker)r.ReadByte(), r => r.ReadBoolean(),
                (w, i) => w.Write((byte)i), (w, i) => w.Write(i)
                ),
            new BoolWrapper(v => BlockRotation = v,() => BlockRotation, nameof(BlockRotation))
        };
    }
}
