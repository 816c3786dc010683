/*
 * Entry state of the tutorial. It blocks monster evolution, which TutorialMap's finish turns back
 * on, then registers the egg state and switches to it.
 */
using Prime31.StateKit;
using UnityEngine;

public class TutorialStart : SKMecanimState<TutorialContext>
{
	public override void begin()
	{
		_context.MonsterEvolutionController.okayToEvolve = false;
		_machine.addState(new TutorialEgg());
		_machine.changeState<TutorialEgg>();
	}

	public override void update(float deltaTime, AnimatorStateInfo stateInfo)
	{

	}

	public override void end ()
	{
		base.end();
	}
}
