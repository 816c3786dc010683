/// <summary>
/// Reacts to an eye poke with a sound and the EyePoke clip, completing once that clip passes 90
/// percent; a poke while the clip already plays completes at once without restarting it.
/// </summary>
public class PokeEyeState : BaseState {
		
	public PokeEyeState(int in_priority) {
		priority = in_priority;
	}
	
	static bool wasInitialized=false;
	public override void Enter() {
		if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Base.EyePoke")) {
			SoundManager.Get().playSfx("ouch");		
			animator.Play("EyePoke");
		} else {
			stateCompleted =true;
		}
	}
	public override void Execute() {
        if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.EyePoke")) {
	        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>0.9f){
				stateCompleted = true;
	    	}
	    }

	}
}
