using Prime31.StateKit;
using UnityEngine;

/// <summary>
/// Runs the first-time tutorial of the "Tutorial" scene: TutorialStart, then the egg, name and map
/// steps, each adding the next to the machine.
/// </summary>
public class TutorialController : MonoBehaviour
{
	/// <summary>
	/// Values of UserModel.TutorialCheckpoint.
	/// </summary>
	public static class Checkpoint
	{
		public const int DONE = (int)TutorialContext.TutorialCheckpoint.TutorialComplete;
	}

	private SKMecanimStateMachine<TutorialContext> machine;

	/// <summary>
	/// In Start, once the scenes are loaded, since the context looks up the main scene's objects.
	/// </summary>
	void Start()
	{
		TutorialContext context = new TutorialContext();
		machine = new SKMecanimStateMachine<TutorialContext>(context.MonsterAnimator, context, new TutorialStart());
	}

	void Update()
	{
		machine.update(Time.deltaTime);
	}
}
