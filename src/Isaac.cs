/*
 * Makes a networked creature climb along a fixed waypoint path once it is woken with an item. The
 * synchronised index, climbing flag and finished flag let peers share the progress. `Update`
 * advances a distance value along the current segment and bumps the index at each waypoint. After
 * the last waypoint it re-enables the creature and notifies nearby authority players. Two
 * coroutines play idle and climbing sounds on timers.
 */
using NetObjects;
using System;
using System.Collections;
using System.Linq;
using Transport;
using UnityEngine;

public class IsaacData : NetObjects.NetData
{
    public byte Index;
    public bool IsClimbing;
    public bool ClimbingOver;

    public override NetDataType DataType => NetDataType.IsaacData;

    /// <summary>
    /// Fields are read in the same order as `Serialize` writes them.
    /// </summary>
    public override void Deserialize(NetworkReader reader, KeyValueStorage.FormatVersion formatVersion)
    {
        Index = reader.ReadByte();
        IsClimbing = reader.ReadBoolean();
        ClimbingOver = reader.ReadBoolean();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Index);
        writer.Write(IsClimbing);
        writer.Write(ClimbingOver);
    }
}

public class Isaac : NetBehaviour<IsaacData>
{
    /// <summary>
    /// Holds the most recently awakened instance.
    /// </summary>
    public static Isaac Instance { get; private set; }

    [SerializeField]
    [HideInInspector]
    private Animator Animator;
    [HideInInspector]
    [SerializeField]
    private Creature Creature;

    [SerializeField]
    private float Speed = 2f;

    private float move;

    /// <summary>
    /// Caches the sibling components in the editor so they are serialized with the object.
    /// </summary>
    private void OnValidate()
    {
        Animator = GetComponent<Animator>();
        Creature = GetComponent<Creature>();
    }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        StartCoroutine(IdleSound());
    }

    public override void OnInit(bool hasAuthority)
    {
        base.OnInit(hasAuthority);
        // The creature logic stays off until the climb has finished, including after loading
        // mid-climb.
        Creature.enabled = Data.ClimbingOver;
    }

    public void AwakeIsaac(IObjectModel item)
    {
        // Wakes only once: when not climbing, still at index 0, and only on the authority.
        if (!Data.IsClimbing && Data.Index == 0 && HasAuthority)
        {
            item.Remove();
            Animator.SetTrigger("Climb");
            Locator.QuestSystem.NotifyEvent(new QuestEvent.Custom("IsaacIsAwaken"));
            StartCoroutine(ClimbSound());
            Data.IsClimbing = true;
            // Index 1 makes `Update` start on the segment from `Path[0]` to `Path[1]`.
            Data.Index = 1;
            SetDirty("AwakeIsaac");
        }
    }

    void Update()
    {
        if (!Data.IsClimbing)
            return;

        // `Data.Index` points at the waypoint being approached, and `move` is the distance already
        // covered from the previous waypoint.
        var Path = IsaacStairs.Instance.Path;
        if (Data.Index < Path.Length)
        {
            Creature.enabled = false;

            var current = Path[Data.Index - 1];
            var next = Path[Data.Index];
            var direction = (next.position - current.position);
            transform.rotation = next.rotation;
            transform.position = current.position + direction.normalized * move;

            // The trigger is set on every frame while within 0.3 units of the next waypoint.
            if ((next.position - transform.position).magnitude < 0.3f)
            {
                Animator.SetTrigger("Climb2");
            }

            // Carries the overshoot into the next segment. For example, `move` 2.3 on a segment of
            // length 2 leaves 0.3 and advances the index.
            if (move > direction.magnitude)
            {
                move -= direction.magnitude;
                Data.Index++;
                SetDirty();
            }

            move += Speed * Time.deltaTime;
        }
        else
        {
            Data.IsClimbing = false;
            Data.ClimbingOver = true;
            SetDirty("Climbing done");
            Creature.enabled = true;
            // Among the closest easy enemies, only players that hold authority are told about this
            // creature.
            foreach (var c in Creature.ClosestEasyEnemies.Select(a => a.GetComponent<IObjectModel>()))
            {
                if (c is Player && (c as Player).HasAuthority)
                {
                    (c as Player).MindSystem.Creature(Creature.id);
                }
            }
        }
    }

    IEnumerator IdleSound()
    {
        // Both loops stop once the component is disabled; the idle loop plays every 5 s.
        while (enabled)
        {
            if (Creature.Sound)
            {
                Creature.Sound.CmdPlay(SoundType.IsaacIdle, 20, false, true);
            }
            yield return new WaitForSeconds(5);
        }
    }

    IEnumerator ClimbSound()
    {
        while (enabled)
        {
            // Plays the climb sound twice per 1.32 s cycle.
            Creature.Sound.CmdPlay(SoundType.IsaacClimb, 12, false, true);
            yield return new WaitForSeconds(0.66f);
            Creature.Sound.CmdPlay(SoundType.IsaacClimb, 12, false, true);
            yield return new WaitForSeconds(0.66f);
        }
    }
}
