/*
 * Network payload for a player's control and animation state, tagged as PlayerControl. Each public
 * field is paired with a wrapper holding a setter, a getter and a name, and GetWrappers appends
 * these wrappers after whatever the base class supplies, so base entries come first.
 */
using System.Collections.Generic;
using System.Linq;
using NetObjects;

public sealed class PlayerControlData : ControlData {

    public bool IsMoving;
    public bool CanShoot;
    public bool CanShootTwice;
    public bool CanThrow;
    public bool Attacking;
    public bool SpecialWalk;
    public bool Standing;
    public float FallVelocity;
    public float MoveIntensity;
    public float LegOrientation;
    public int BulletCount;

    public override NetDataType DataType => NetDataType.PlayerControl;

    private readonly List<IWrapper> m_Wrappers;

    protected override List<IWrapper> GetWrappers() {
        // A new list is built on each call, so callers never receive m_Wrappers itself.
        return base.GetWrappers().Concat(m_Wrappers).ToList();
    }

    /// <summary>
    /// The wrappers are built in the constructor because their lambdas capture this instance's
    /// fields; MoveIntensity is published under the name MoveAnimationIntensity.
    /// </summary>
    public PlayerControlData() {
        m_Wrappers = new List<IWrapper> {
            new BoolWrapper(v => { IsMoving = v; }, () => IsMoving, "IsMoving"),
            new BoolWrapper(v => { CanShoot = v; }, () => CanShoot, "CanShoot"),
            new BoolWrapper(v => { CanShootTwice = v; }, () => CanShootTwice, "CanShootTwice"),
            new BoolWrapper(v => { CanThrow = v; }, () => CanThrow, "CanThrow"),
            new BoolWrapper(v => { Attacking = v; }, () => Attacking, "Attacking"),
            new BoolWrapper(v => { SpecialWalk = v; }, () => SpecialWalk, "SpecialWalk"),
            new BoolWrapper(v => { Standing = v; }, () => Standing, "Standing"),
            new FloatWrapper(v => { FallVelocity = v; }, () => FallVelocity, "FallVelocity"),
            new FloatWrapper(v => { MoveIntensity = v; }, () => MoveIntensity, "MoveAnimationIntensity"),
            new FloatWrapper(v => { LegOrientation = v; }, () => LegOrientation, "LegOrientation"),
            new IntWrapper(v => { BulletCount = v; }, () => BulletCount, "BulletCount")
        };
    }
}
