/// <summary>
/// Locks the UI and monster interaction, hides any sticky dialog and plays the evolution start
/// clip, then calls Exit once that clip passes 90 percent; Exit adds nothing to the base behaviour.
/// </summary>
public class EvolutionStartState : BaseState
{
    private const string StartAnimationName = "Base.alf_evolution_start";
    private const int StartAnimationLength = 6;
    
    public EvolutionStartState(int in_priority)
    {
        priority = in_priority;
    }

    public override void Enter()
    {
        GlobalDispatcher.ui.global.disableUi.Invoke();
        animator.Play(StartAnimationName);
        GlobalDispatcher.monster.to.disableInteraction.Invoke();
        GlobalDispatcher.ui.dialog.hideStickyGenericDialog.Invoke();
    }

    public override void Execute()
    {
        // Waits for the start clip to actually be current, since Play applies on a later frame.
        if (animator.GetCurrentAnimatorStateInfo(0).IsName(StartAnimationName))
        {
            if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f)
            {
                Exit();
            }
        }
    }

    public override void Exit()
    {
        base.Exit();
    }
}
