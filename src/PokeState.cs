/*
 * Plays the giggle-poke clip and completes once it passes 90 percent, or completes at once if that
 * clip is already playing.
 */
using UnityEngine;

public class PokeState : BaseState {
	static bool wasInitialized=false;
	
	public PokeState(int in_priority) {
		priority = in_priority;
	}
	
	public override void Initialize (Animator a, StateMachine m) {
		if (!wasInitialized){
			wasInitialized=true;
			// The static flag means the giggle sound set is created by the first instance
			// initialized only.
			SoundManager.Get().createSet("giggles", new string[] {"AlfGiggle1","AlfGiggle2","AlfGiggle3"});			
		}
		base.Initialize(a,m);
	}
	
	public override void Enter() {
		if (!animator.GetCurrentAnimatorStateInfo (0).IsName ("Base.alf_giggle_poke_anim")) {
			animator.Play ("alf_giggle_poke_anim");
			// Giggles play for every model except the amoeba.
			if (UserModel.CurrentUser.Monster.Model!=EvolutionController.MonsterModel.AMOEBA){
				SoundManager.Get ().playRandomSfxFromSetInterruptAllSet ("giggles");
			}
		} else {
			stateCompleted=true;
		}

	}
	public override void Execute() {
	    if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_giggle_poke_anim")) {
	        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>0.9f){
				stateCompleted=true;
	        }
	    }
	}
}
