public class DrinkWaterState : BaseState {
	
	
	public DrinkWaterState(int in_priority) {
		priority = in_priority;
	}
	
	public override void Enter() {
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward += onMonsterAward;	
		SoundManager.Get().playSfxDelayed("AlfDrink", 2.16f);
	    animator.Play("alf_drink_action_anim");
	}
	
	public override void Execute() {
	    // The completion check waits for the RewardState's dance clip, not the drink clip, so this
	    // state ends only after a reward state has played it.
	    if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_happy_dance_reward_anim")){
	        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>1f){
				stateCompleted=true;
	        }
	    }
	}	
	public override void Exit() 
	{
		GlobalDispatcher.ui.bubbleSystem.doMonsterReward -= onMonsterAward;	
		base.Exit(); 
	}
	
	/// <summary>
	/// A reward during the drink adds a priority 1 RewardState.
	/// </summary>
	void onMonsterAward(string message, int coins, int apples) {
		stateMachine.AddState(new RewardState(1));
	}
	
}
