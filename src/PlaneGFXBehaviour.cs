using UnityEngine;

public class PlaneGFXBehaviour : StateMachineBehaviour 
{
    GateGFX gateGFX;
    
    // OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        
        // GateGFX sits on the animator's parent, so it is looked up on each entry. Exit resets the
        // plane only if that lookup found one.
        gateGFX = animator.transform.parent.gameObject.GetComponent<GateGFX>();
    }

    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) 
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        
        if(gateGFX)
        {
            gateGFX.ResetPlaneParam();
        }
    }
}
