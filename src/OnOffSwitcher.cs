/*
 * Each use flips a flag and fires an Animator trigger named "true" or "false", starting with
 * "true".
 */
using UnityEngine;


[RequireComponent(typeof(UsableCmdRpc))]
public class OnOffSwitcher : UsableBehaviour
{
    [SerializeField]
    Animator thisAnimator;

    bool switcher;

    void Start()
    {
        // Falls back to the Animator on this object when none is assigned.
        if (!thisAnimator)
        {
            
            thisAnimator = GetComponent<Animator>();
            
        }
        
    }

    public override void Perform(KeyValueStorage.UID sender)
    {
        base.Perform(sender);
        switcher = !switcher;
        

        // bool.ToString gives "True" or "False", and lowercasing turns that into the trigger name.
        thisAnimator.SetTrigger(switcher.ToString().ToLower());

    }

}
