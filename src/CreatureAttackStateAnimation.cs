using UnityEngine;

/// <summary>
/// All callbacks are empty, so attaching this has no effect.
/// </summary>
public class CreatureAttackStateAnimation : StateMachineBehaviour 
{
    /// <summary>
    /// Declared but never assigned.
    /// </summary>
    CreatureControl ccc;
	// OnStateEnter is called before OnStateEnter is called on any state inside this state machine
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        
	}

	// OnStateUpdate is called before OnStateUpdate is called on any state inside this state machine
	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
		
	}

	// OnStateExit is called before OnStateExit is called on any state inside this state machine
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {

	}
}
