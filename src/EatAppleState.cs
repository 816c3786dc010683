/// <summary>
/// Shows the apple-received dialog, locks the UI and monster interaction, hides any sticky dialog
/// and plays the eating clip with the hand apple shown. Once the animator's AppleReady flag is
/// false and the eating clip is no longer playing, Execute calls Exit, which undoes all of that.
/// </summary>
public class EatAppleState : BaseState {
	
	public EatAppleState(int in_priority) {
		priority = in_priority;
	}
	
	public override void Enter() {
		
		stateCompleted=false;
		GlobalDispatcher.ui.dialog.showGenericDialog.Invoke(new BubbleMessageObject(StringService.GetStringForKey(StringService.AppleRecieve), false, true, false));

		GlobalDispatcher.ui.global.disableUi.Invoke();    

		// Skipped while the eating clip already runs, so re-entering neither restarts it nor
		// repeats the sound.
		if(!animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_eat_apple_anim")){
			GlobalDispatcher.monster.to.showHandApple.Invoke();
			animator.Play("alf_eat_apple_anim");
			SoundManager.Get().playSfxDelayed("Eat", 1.5f);
		}

		GlobalDispatcher.monster.to.disableInteraction.Invoke();
		GlobalDispatcher.ui.dialog.hideStickyGenericDialog.Invoke();
	}
	
	public override void Execute() {
		if(!animator.GetBool("AppleReady")){
        if(!animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_eat_apple_anim")){
				Exit();
			}
		}
	}
	
	public override void Exit() {
		// Setting the flag back to true keeps Execute's check from passing again on later frames.
		animator.SetBool("AppleReady", true);

        GlobalDispatcher.monster.to.hideHandApple.Invoke();

    	GlobalDispatcher.ui.global.enableUi.Invoke();
		GlobalDispatcher.monster.to.enableInteraction.Invoke();
		
		
		GlobalDispatcher.ui.dialog.allowGenericDialogs.Invoke();
		base.Exit();
	}	
	
}
