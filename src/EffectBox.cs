/*
 * Applies a named effect to actors with authority that enter this object's box trigger, and
 * finishes it when they exit. A tracking list ensures each actor gets the effect once. Entry is
 * filtered by target kind and can optionally detach the camera from its target. Returning to the
 * pool or disabling finishes the effect for every actor still tracked.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class EffectBox : PoolObject
{
    public string effectId = "Warming";
    public AuraTarget target = AuraTarget.Player;

    public bool detachCamera;

    private BoxCollider area;

    private List<IActor> effecteds = new List<IActor>();

    private const float m_DeltaTime = 0.5f;
    private static readonly WaitForSeconds m_Update = new WaitForSeconds(m_DeltaTime);

    private void Awake()
    {
        area = GetComponent<BoxCollider>();
    }

    public override void OnPush()
    {
        Finish();

        base.OnPush();
    }

    private void OnTriggerEnter(Collider other)
    {
        var target = other.GetComponentInParent<IActor>();

        // Actors without authority, actors already tracked and actors of the wrong kind are
        // ignored; AuraTarget.All passes both kind checks.
        if (target == null || !target.HasAuthority || effecteds.Contains(target) ||
            (this.target == AuraTarget.Creature && !(target is Creature)) ||
            (this.target == AuraTarget.Player && !(target is Player)))
            return;

        if (detachCamera)
        {
            BrandNewUI.CameraMovement.instance.targetNotPlayer = true;
            BrandNewUI.CameraMovement.instance.targetTransform = null;
        }

        target.CmdAddEffect(this.effectId);
        effecteds.Add(target);

        Debug.LogWarning(target.gameObject.name + " enter effect " + gameObject.transform.parent.gameObject.name);
    }

    private void OnTriggerExit(Collider other)
    {
        // Exit searches parents as enter does, so an actor whose collider is on a child
        // object is found both when added and when removed.
        var target = other.GetComponentInParent<IActor>();

        if (target == null || !effecteds.Contains(target))
            return;

        target.CmdFinishEffect(this.effectId);
        effecteds.Remove(target);

        Debug.LogWarning(target.gameObject.name + " exit effect " + gameObject.transform.parent.gameObject.name);
    }

    private void OnDisable()
    {
        Finish();
    }

    public void Finish()
    {
        // Clearing the list afterwards keeps a later OnDisable or OnPush from finishing the effect
        // again.
        foreach (var effected in effecteds)
            effected.CmdFinishEffect(this.effectId);

        effecteds.Clear();
    }
}
