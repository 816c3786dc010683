using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the monster's BaseStates on its animator, one at a time. AddState queues a state; Update
/// runs the current one and, once it has exited, the queued state of highest priority (the earliest
/// of equals). A queued state of higher priority than the current one interrupts it: the
/// interrupted state waits in the queue and later resumes with Execute, without a second Enter.
/// </summary>
public class StateMachine
{
	private Animator animator;
	private BaseState current;
	private List<BaseState> queue = new List<BaseState>();

	public StateMachine(Animator animator)
	{
		this.animator = animator;
	}

	public void AddState(BaseState state)
	{
		state.Initialize(animator, this);
		state.entered = false;
		state.exited = false;
		queue.Add(state);
	}

	public void Update()
	{
		BaseState next = null;
		foreach (BaseState state in queue)
		{
			if (next == null || state.priority > next.priority)
			{
				next = state;
			}
		}

		if (next != null && (current == null || next.priority > current.priority))
		{
			queue.Remove(next);
			if (current != null)
			{
				queue.Insert(0, current);
			}
			current = next;
		}

		if (current == null)
		{
			return;
		}

		if (!current.entered)
		{
			current.entered = true;
			current.Enter();
		}

		if (!current.exited && !current.stateCompleted)
		{
			current.Execute();
		}

		// A state that ended itself through Exit is not exited twice.
		if (!current.exited && current.stateCompleted)
		{
			current.Exit();
		}

		if (current.exited)
		{
			current = null;
		}
	}
}
