/*
 * A state with no behaviour of its own; it stays active until OnFullScreenExit is called from
 * outside, which runs Exit.
 */
using UnityEngine;

public class FrozenState : BaseState {
	
	public FrozenState(int in_priority) {
		   priority = in_priority;
	}
	
	public override void Initialize(Animator a, StateMachine m) {
		base.Initialize(a, m);
	}

	public override void Enter() {
	
  }
	
	public override void Exit() {
	   	base.Exit ();
  }

    public void OnFullScreenExit()
    {
        Exit();
    }
}
