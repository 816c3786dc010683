/*
 * Shows or hides the animator object's child egg_prop on entering the attached state, according to
 * ShowEgg, and hides it again on exit when ShowEgg is false.
 */
using UnityEngine;

/// <summary>
/// Egg visibility.
/// </summary>
public class EggVisibility : StateMachineBehaviour {
    GameObject Egg;
    public bool ShowEgg = true;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Egg = animator.transform.FindChild("egg_prop").gameObject;
        if (ShowEgg)
            Egg.SetActive(true);
        else
            Egg.SetActive(false);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // When ShowEgg is true the egg stays visible after the state ends.
        if (!ShowEgg)
            Egg.SetActive(false);
    }
}
