/*
 * Counts upward swipes as rope jumps: each one replays the jump clip and adds to the counter, and
 * after at least three the state completes once the jump clip passes 90 percent. The two swipe
 * recognizers are static and registered with TouchKit only by the first instance initialized, so
 * every instance shares them. Each instance hooks its handlers on Enter and unhooks them on Exit,
 * which also shows the customizer.
 */
using Prime31.StateKit;
using UnityEngine;

public class JumpRopeState : BaseState
{
 	int _jumpCounter = 0;
    
    static TKSwipeRecognizer upRecognizer;
	static TKSwipeRecognizer downRecognizer;
	/// <summary>
	/// Guards the subscriptions so a repeated Enter without an Exit does not hook the handlers
	/// twice.
	/// </summary>
	private bool listening = false;

	public JumpRopeState (int in_priority) {
		priority = in_priority;
	}
	
	static bool wasInitialized = false;
	public override void Initialize(Animator a, StateMachine m) {
		base.Initialize (a, m);
		if (!wasInitialized){
			wasInitialized = true;
            upRecognizer = new TKSwipeRecognizer(TKSwipeDirection.Up);
            downRecognizer = new TKSwipeRecognizer(TKSwipeDirection.Down);
			TouchKit.addGestureRecognizer(upRecognizer);
	        TouchKit.addGestureRecognizer(downRecognizer);
		}
	}

    public override void Enter()
    {
		// Reset so this instance can be entered again and wait for three new jumps.
		_jumpCounter = 0;
		stateCompleted = false;
		addListeners();
    }
    
    public override void Execute() {
	    // For example, after three swipes completion waits for the third jump clip to pass 0.9; a
	    // fourth swipe before that restarts the clip and pushes completion back.
	    if (_jumpCounter>=3 && isDoneJumping()) {
		    stateCompleted =true;
		}
	 }
	
	public override void Exit() 
	 { 
		GlobalDispatcher.ui.customizer.show.Invoke();
		
		removeListeners();
		base.Exit();
	}
	
    public void addListeners() {
	    if (!listening) {
		    listening = true;
		    upRecognizer.gestureRecognizedEvent +=onSwipeUp;
		    downRecognizer.gestureRecognizedEvent +=onSwipeDown;
	    }
    }
    public void removeListeners() {
	    if (listening) {
		    listening = false;
		    upRecognizer.gestureRecognizedEvent -=onSwipeUp;
		    downRecognizer.gestureRecognizedEvent -=onSwipeDown;
	    }
	}    
	
	private void DoFancyMove() {
		animator.Play("alf_jump1_anim");
		_jumpCounter+=1;
	}
	
	private void onSwipeUp(TKSwipeRecognizer r) {
		DoFancyMove ();
	}
	
	private void onSwipeDown(TKSwipeRecognizer r) {
	}	

	private bool inJumpWindow() {
	  if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_jump1_anim")) {
		  if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime <0.7f){
			  if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>0.5f){
				  return true;
			  }
		  }
	  }
	  return false;
	}
	private bool isDoneJumping() {
		// Progress is read before the name, so a clip that is not the jump clip never counts as
		// done.
		if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime>0.9f) {
            if(animator.GetCurrentAnimatorStateInfo(0).IsName("Base.alf_jump1_anim")) {
		       return true;
            }
        }
        return false;
	}
}
