/*
 * Enables the FootSteps on the animator's object when the state is entered and, if disableOnExit
 * is set, disables it on exit, so footfall detection runs only while this state plays.
 */
using UnityEngine;

public class MoveState : StateMachineBehaviour
{
	FootSteps footsteps;
    public bool disableOnExit = true;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		if(footsteps == null)
		{
			footsteps = animator.GetComponent<FootSteps>();
		}

		footsteps.enabled = true;
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
	{
        if (disableOnExit)
        {
            footsteps.enabled = false;
        }
	}
}
