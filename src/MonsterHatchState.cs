/*
 * Plays the Hatch clip unless it is already playing, and completes once that clip is past 90
 * percent of its playback.
 */
using UnityEngine;


public class MonsterHatchState : BaseState {
	
	public MonsterHatchState(int in_priority) {
		priority = in_priority;
	}
	
	public override void Enter() {
		if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Base.Hatch")) {
			animator.Play("Hatch");
		}
	}
	public override void Execute()
	{
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Base.Hatch")) 
		{
			if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f) 
			{	
				stateCompleted = true;
			}
		}
	}
}
