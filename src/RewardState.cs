/// <summary>
/// Plays the happy dance clip and completes once it passes 90 percent; the drink and sleep states
/// add it when a monster reward arrives.
/// </summary>
public class RewardState : BaseState {
	public RewardState(int in_priority) {
		priority = in_priority;
	}
	
	public override void Enter() {
		stateCompleted=false;
        animator.Play("alf_happy_dance_reward_anim");
	}
	
	public override void Execute() {
		if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_happy_dance_reward_anim")){
	        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>0.9f){
				stateCompleted=true;
	        }
	    }
	}	
	public override void Exit() 
	{
		base.Exit(); 
	}
    
}
