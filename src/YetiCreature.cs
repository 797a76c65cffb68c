/*
 * Yeti creature whose hunt state chooses, in priority order, a roar that rains rocks, a rage
 * power-up, a leap, a melee attack, a sprint attack or Finding. For each skill the authority plays
 * the control method locally and sends an RPC; the handler registered in OnInit runs the same
 * control method on the receivers. The rock rain is an authority coroutine that drops 24 rocks,
 * spawning each one locally and again by RPC. Updating replaces the base loop: it regenerates
 * health, runs the first applicable state, then waits.
 */
using System.Collections;
using System.Linq;
using Transport;
using UnityEngine;

using CreatureFactory = Creature.BaseStateFactory;
using NetObjects;


[RequireComponent(typeof(BaseHealth))]
[RequireComponent(typeof(AIWalker))]
public class YetiCreature : Creature
{
    public GameObject YetiRock;
    float lastYetiJumpTime;
    float lastYetiRageTime;
    float lastYetiRoarTime;
    Vector2[] posList;
    public new YetiCreatureControl Control { get { return (YetiCreatureControl)base.Control; } }

    protected override CreatureFactory[] GenerateStateFactories()
    {
        return new CreatureFactory[] { new EscapeStateFactory(this), new FriendlyStateFactory(this), new YetiHuntStateFactory(this), new PatrolStateFactory(this), new IdleStateFactory(this) };
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        Identity.RegisterRPCHandler((YetiRoarRpc rpc) => { Control.YetiRoar(); });
        Identity.RegisterRPCHandler((YetiSkillRpc rpc) => {
            var distance = Vector3.Distance(Position, rpc.Target);
            if(rpc.IsPowerUp)
                Control.YetiPowerUp();
            else
                Control.YetiJump(rpc.Target);
        });
        Identity.RegisterRPCHandler((YetiCreateBlockRpc rpc) => { VisualCreateRock(rpc.Position); });
    }

    // Overrides base behaviour
    protected override IEnumerator Updating()
    {
        while (enabled)
        {
            if (CanRegen)
                HealthRegen();
            // Factories are tried in GenerateStateFactories order: escape, friendly, hunt, patrol,
            // idle. First throws if none applies.
            state = (StateFactories.First(f => f.Applicable()).GetState());
            yield return state.Updating();
            yield return waitUpdate;
        }
    }

    void YetiSkill(Vector3 target, bool isPowerUp)
    {
        // Callers have already played the effect locally, so the RPC only replays it on receivers,
        // where IsPowerUp chooses power-up or jump.
        if (HasAuthority)
            SendRpc(new YetiSkillRpc
            {
                Target = target,
                IsPowerUp = isPowerUp
            }, false);
    }
    
    void YetiRoar()
    {
        if (HasAuthority)
            SendRpc(new YetiRoarRpc(), false);
    }

    void VisualCreateRock(Vector3 pos)
    {
        Instantiate(YetiRock, pos, Quaternion.identity);
    }

    void AuthInstRocks()
    {
        if (!HasAuthority)
        {
            Debug.LogError("Trying to call method without authority");
            return;
        }
        StartCoroutine(AuthInstRocksCoroutine());
    }

    IEnumerator AuthInstRocksCoroutine()
    {
        if (!HasAuthority)
            yield break;
        yield return new WaitForSeconds(1f);
        if (YetiRock == null)
        {
            yield return null;
        }
        // Stores each rock's offset. A new offset is rejected when it rounds to the same
        // whole-number cell as any entry, including the unfilled (0, 0) entries. So no rock gets a
        // rounded (0, 0) offset, and no two rocks share a cell.
        posList = new Vector2[24];
        bool isInPosList = false;
        int RockCount = 0;
        // Counted once at the start; each rock then picks a random target from it by index.
        int TargetCount = ClosestEasyEnemies != null? ClosestEasyEnemies.Count() : 0;
        while (RockCount < 24)
        {
            Vector3 position;
            Vector2 insideCircle = Random.insideUnitCircle * 3f;
            foreach (Vector2 v in posList)
            {

                if (System.Convert.ToInt32(v.x) == System.Convert.ToInt32(insideCircle.x) && System.Convert.ToInt32(v.y) == System.Convert.ToInt32(insideCircle.y))
                {
                    isInPosList = true;
                }
            }
            if (!isInPosList)
            {
                posList[RockCount].x = insideCircle.x;
                posList[RockCount].y = insideCircle.y;

                // With two targets, the first six rocks fall within 2 units of a random target
                // (offset radius 3 divided by 1.5) and the rest within 9 units (radius 3 times 3).
                // With no targets, rocks fall within 12 units of the yeti.
                if (TargetCount > 0)
                {
                    var givenNumber = ClosestEasyEnemies.ElementAt(Random.Range(0, TargetCount));
                    if (RockCount < TargetCount * 3)
                    {
                        // Rocks start 100 units above the yeti's height; YetiFallingRock moves
                        // them down that distance over 3 seconds.
                        position = new Vector3(givenNumber.Position.x + insideCircle.x / 1.5f, transform.position.y + 100, givenNumber.Position.z + insideCircle.y / 1.5f);
                    }
                    else
                    {
                        position = new Vector3(givenNumber.Position.x + insideCircle.x * 3f, transform.position.y + 100, givenNumber.Position.z + insideCircle.y * 3f);
                    }
                }
                else
                {
                    position = new Vector3(transform.position.x + insideCircle.x * 4, transform.position.y + 100, transform.position.z + insideCircle.y * 4);
                }
                VisualCreateRock(position);
                RockCount++;
                SendRpc(new YetiCreateBlockRpc
                {
                    Position = position
                }, false);
                // Only accepted offsets wait RockPeriod; after a rejection, isInPosList is reset
                // and the loop retries in the same frame.
                yield return new WaitForSeconds(RockPeriod);
            }
            else
                isInPosList = false;
        }
        yield return new WaitForEndOfFrame();
    }

    float RockPeriod = 0.1f;


    protected class YetiHuntStateFactory : HuntStateFactory
    {
        private readonly YetiCreature yetiCreature;

        public YetiHuntStateFactory(YetiCreature creature) : base(creature)
        {
            yetiCreature = creature;
        }
        protected override BaseState CreateState()
        {
            return new YetiHuntState(yetiCreature);
        }
    }

    protected class YetiHuntState : HuntState
    {
        private readonly YetiCreature yeti;
        /// <summary>
        /// Per-state timers set to the creation time, so a roar can first happen after 10 seconds,
        /// rage after 12 and a leap after 6. Each skill also waits 2 seconds after the other two.
        /// </summary>
        private float lastYetiRoarTime;
        private float lastYetiRageTime;
        private float lastYetiJumpTime;

        public YetiHuntState(YetiCreature yeti) : base(yeti)
        {
            this.yeti = yeti;
            lastYetiRoarTime = Time.time;
            lastYetiRageTime = Time.time;
            lastYetiJumpTime = Time.time;
        }

        public override IEnumerator Updating()
        {
            yeti.AuthSetTarget(yeti.ClosestEasyEnemy);
            
            float distanceYetiToTarget = Vector3.Distance(yeti.Position, yeti.Target.Position);
            // Roar branch needs the target farther than 2, 10 seconds since the last roar and a 10
            // percent roll. Random.Range(0, 100) excludes 100, so values 0 to 9 pass.
            if (yeti.canAttack && distanceYetiToTarget > 2f && Time.time > lastYetiRoarTime + 10f && Random.Range(0, 100) < 10 && Time.time > lastYetiRageTime + 2f && Time.time > lastYetiJumpTime + 2f)
            {
                yeti.Stop();
                lastYetiRoarTime = Time.time;
                yeti.AuthInstRocks();
                yeti.Control.YetiRoar();
                yeti.YetiRoar();
            }
            else if (yeti.canAttack && distanceYetiToTarget > 2f && Time.time > lastYetiRageTime + 12f && Random.Range(0, 100) < 10 && Time.time > lastYetiRoarTime + 2f && Time.time > lastYetiJumpTime + 2f)
            {
                yeti.Stop();
                // The rage effect is added only when absent, but the power-up animation and RPC
                // run either way.
                if (!yeti.Locator.EffectStorage.Has("YetiRage"))
                    yeti.CmdAddEffect("YetiRage", false);
                yeti.Control.YetiPowerUp();
                lastYetiRageTime = Time.time;
                yeti.YetiSkill(yeti.Target.Position, true);
            }
            else if (yeti.canAttack && distanceYetiToTarget > 5f && distanceYetiToTarget < 12f)
            {
                // Whenever the 5 to 12 distance band is met, this else-if branch is taken even if
                // the leap checks fail. So neither melee nor sprint is tried in that band on this
                // pass.
                if (yeti.ClearToTarget(distanceYetiToTarget, 90f, true) && Time.time > lastYetiJumpTime + 6f && Random.Range(0, 100) < 10 && Time.time > lastYetiRageTime + 2f && Time.time > lastYetiRoarTime + 2f)
                {
                    yeti.Stop();
                    yeti.CmdAddEffect("YetiStunResist", false);
                    lastYetiJumpTime = Time.time;
                    yeti.Control.YetiJump(yeti.Target.Position);
                    yeti.YetiSkill(yeti.Target.Position, false);
                }
            }
            else if (distanceYetiToTarget < yeti.attackRange.value)
            {
                if (!yeti.canAttack)
                {
                    // wait
                }
                else if (yeti.ClearToTarget(distanceYetiToTarget, 30f, true))
                {
                    yeti.AuthAttackTarget();
                }
            }
            else if (yeti.canSprint && distanceYetiToTarget > yeti.sprintRange.value * 0.8f && distanceYetiToTarget < yeti.sprintRange.value * 1.1f && yeti.ClearToTarget(yeti.sprintRange.value, 30f, false) && Time.time > lastYetiJumpTime + 2f && Time.time > lastYetiRageTime + 2f && Time.time > lastYetiRoarTime + 2f)
            {
                // Sprint is skipped only when the target is an Actor that already carries the
                // effect whose id is in warming; any other target is sprinted at.
                if(!(yeti.Target is Actor) || !(yeti.Target as Actor).Effects.Any(e => e.Id == yeti.warming))
                {
                    yeti.Control.AuthAttackSprint(yeti.Target.Position);
                    yeti.AuthAttack(yeti.Target.Position, true);
                }
            }
            else
            {
                if (yeti.CanFind)
                    yield return yeti.Finding(yeti.Target);
            }
        }
    }
}
