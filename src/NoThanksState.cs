/// <summary>
/// Shows the apple-declined dialog and plays the refusal clip with its sound, completing once that
/// clip passes 90 percent. On Exit it gives back monster interaction and generic dialogs after the
/// base Exit.
/// </summary>
public class NoThanksState : BaseState {
	public NoThanksState(int in_priority) {
		priority = in_priority;
	}
	
	public override void Enter() {

		// Reset so a reused instance waits for the new clip.
		stateCompleted=false;
        GlobalDispatcher.ui.dialog.showGenericDialog.Invoke(new BubbleMessageObject(StringService.GetStringForKey(StringService.AppleDeny), false, true, false));
        animator.Play("alf_no_thanyou_action_anim");
        SoundManager.Get().playSfx("No-no-no");
	}
	
	public override void Execute() {

	    if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_no_thanyou_action_anim")) {
	        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>0.9f){
				stateCompleted=true;
	        }
	    }
	}
	
	public override void Exit() {
		base.Exit();
		GlobalDispatcher.monster.to.enableInteraction.Invoke();
		GlobalDispatcher.ui.dialog.allowGenericDialogs.Invoke();
	}		
}
