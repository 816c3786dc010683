/// <summary>
/// Shows the challenge-complete dialog and plays the happy dance clip, then marks itself completed
/// once that clip passes 90 percent of its playback.
/// </summary>
public class ChallengeCompleteState : BaseState {


	public ChallengeCompleteState(int in_priority) {
		priority = in_priority;
	}
	
	public override void Enter() {
		stateCompleted=false;
        animator.Play("alf_happy_dance_reward_anim");
		GlobalDispatcher.ui.dialog.showGenericDialog.Invoke(new BubbleMessageObject(StringService.GetStringForKey("challenge_complete")));
	}
	
	public override void Execute() {
		if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_happy_dance_reward_anim")){
		// The name check matters: Play only takes effect on a later frame, so a previous clip's
		// progress cannot end this state early.
		if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>0.9f){
			stateCompleted=true;
			}
		}
	}
}
