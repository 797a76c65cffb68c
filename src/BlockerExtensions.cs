/*
 * Extension methods that tell whether a move or attack blocker is one of the three kinds, Stun,
 * InBuilding and Ending, kept for serialization; any other value gives false.
 */
using System.Linq;

public static class BlockerExtensions
{
    private static readonly AttackBlocker[] c_SerializedAttackBlockers = new[]
    {
        AttackBlocker.Stun,
        AttackBlocker.InBuilding,
        AttackBlocker.Ending
    };

    private static readonly MoveBlocker[] c_SerializedMoveBlockers = new[]
    {
        MoveBlocker.Stun,
        MoveBlocker.InBuilding,
        MoveBlocker.Ending
    };

    public static bool ShouldBeSerialized(this AttackBlocker blocker)
    {
        return c_SerializedAttackBlockers.Contains(blocker);
    }

    public static bool ShouldBeSerialized(this MoveBlocker blocker)
    {
        return c_SerializedMoveBlockers.Contains(blocker);
    }
}
