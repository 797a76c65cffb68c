/*
 * Keeps a creature near a networked anchor point. AIGuardData carries that point as a single
 * Vector3, and it is set from the object's current position when initial data is created. Once the
 * object is enabled and initialized, a coroutine polls every half second. If the creature strays
 * beyond maxDistance, the coroutine waits on Creature.ReturnCall toward the point. If there are
 * also no colliders on layer mask 1024 within 60 units, it teleports the creature back through
 * SetPosition.
 */
using NetObjects;
using System.Collections;
using Transport;
using UnityEngine;
using KeyValueStorage;

public class AIGuardData : NetData
{
    public override NetDataType DataType => NetDataType.AIGuardData;

    public Vector3 pointToSecure;
    public override void Deserialize(NetworkReader reader, FormatVersion formatVersion)
    {
        pointToSecure = reader.ReadVector3();
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(pointToSecure);
    }
}

public class AIGuard : NetBehaviour<AIGuardData>
{
    Creature creature;
    Creature Creature
    {
        get
        {
            if (creature != null)
                return creature;
            return creature = GetComponent<Creature>();
        }
    }

    public float maxDistance = 10f;
    WaitForSeconds waitUpdate = new WaitForSeconds(0.5f);
    float detectionReduction = 10f;
    bool IsOverMaxDistance => Vector3.Distance(Creature.Position, Data.pointToSecure) > maxDistance;

    public override void CreateInitialData()
    {
        base.CreateInitialData();
        Data.pointToSecure = GetComponent<NetTransformBehaviour>().Position;
        SetDirty("Data changed");
    }

    protected override void OnEnabledAndInitialized(bool hasAuthority)
    {
        base.OnEnabledAndInitialized(hasAuthority);
        StartCoroutine(DistanceChecking());
    }

    IEnumerator DistanceChecking()
    {
        // The loop ends once the Creature is disabled; it is only started again from
        // OnEnabledAndInitialized.
        while (Creature.enabled)
        {
            if (IsOverMaxDistance)
            {
                yield return Creature.ReturnCall(Data.pointToSecure);
            }
            if (Physics.OverlapSphere(Creature.transform.position, 60f, 1024).Length == 0 && Vector3.Distance(Creature.Position, Data.pointToSecure) > maxDistance)
            {
                SetPosition(Data.pointToSecure);
                // After a teleport the loop waits twice, so that pass lasts one second instead of
                // half a second.
                yield return waitUpdate;
            }
            yield return waitUpdate;
        }
    }
    /// <summary>
    /// Hides the owner's creature name text, then moves the transform directly and clears the path
    /// so the old route isn't followed from the new spot.
    /// </summary>
    public void SetPosition(Vector3 target)
    {
        var master = Creature.Owner;
        if (master != null)
        {
            var creat = master.Creatures;
            if (creat != null)
                creat.DestroyNameTextMesh();
        }

        transform.position = target;
        Creature.ClearPath();
    }
}
