using UnityEngine;

/// <summary>
/// One of the monster's behaviours, run by StateMachine: Enter once, Execute every frame until
/// stateCompleted, then Exit. A state may also end itself by calling Exit.
/// </summary>
public abstract class BaseState
{
	/// <summary>
	/// Higher runs first, and a queued state of higher priority interrupts the running one.
	/// </summary>
	protected internal int priority;
	protected Animator animator;
	protected StateMachine stateMachine;
	protected internal bool stateCompleted;

	internal bool entered;
	internal bool exited;

	/// <summary>
	/// Called by StateMachine.AddState.
	/// </summary>
	public virtual void Initialize(Animator a, StateMachine m)
	{
		animator = a;
		stateMachine = m;
	}

	public abstract void Enter();

	public virtual void Execute()
	{
	}

	/// <summary>
	/// Overrides must call base.Exit(), which tells the machine to move on.
	/// </summary>
	public virtual void Exit()
	{
		exited = true;
	}
}
