/*
 * Ends the evolution sequence by showing the evolution-complete dialog and playing the end clip.
 * Once that dialog has been shown, it hides the given screen object and gives back the UI, monster
 * interaction and generic dialogs.
 */
using UnityEngine;


public class EvolutionEndState : BaseState
{
    private GameObject screen;
    private const string EndAnimationName = "Base.alf_evolution_end";
    
    public EvolutionEndState(int in_priority, GameObject screen)
    {
        priority = in_priority;
        this.screen = screen;
    }

    public override void Enter()
    {
		BubbleMessageObject message = new BubbleMessageObject(StringService.GetStringForKey(StringService.EvolutionComplete));
        // Exit is driven by the dialog's AfterShowing callback, not by Execute, which does
        // nothing.
        message.AfterShowing += Exit;
        GlobalDispatcher.ui.dialog.showGenericDialog.Invoke(message);
        animator.Play(EndAnimationName);
    }

    public override void Execute()
    {
    }

    public override void Exit()
    {
        screen.SetActive(false);
        GlobalDispatcher.ui.global.enableUi.Invoke();
        GlobalDispatcher.monster.to.enableInteraction.Invoke();
        GlobalDispatcher.ui.dialog.allowGenericDialogs.Invoke();
        base.Exit();
    }
}
