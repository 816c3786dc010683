public class SleepState : BaseState {
	
	
	public SleepState(int in_priority) {
		priority = in_priority;
	}
	
	public override void Enter() {
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward += onMonsterAward;	
	    animator.Play("alf_resting_action_anim");
	}
	
	public override void Execute() {
	    // Checks the dance clip the RewardState plays, not the resting clip, so sleeping ends only
	    // after a reward has played that clip.
	    if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_happy_dance_reward_anim")){
	        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>=1f){

				stateCompleted=true;
	        }
	    }
	}	
	public override void Exit() 
	{
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward -= onMonsterAward;	
		base.Exit(); 
	}
	
	void onMonsterAward(string message, int coins, int apples) {
		stateMachine.AddState(new RewardState(1));
	}
	
}
