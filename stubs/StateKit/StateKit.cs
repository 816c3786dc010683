// Stand-in for Prime31 StateKit: own small state machines (one keyed by state type; the Mecanim one hands each update the animator's state).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.StateKit
{
	#region Shared core
	/// <summary>What both kinds of state have: their machine, its context and the begin/reason/end steps.</summary>
	public abstract class SKStateBase<T, M>
	{
		protected M _machine;
		protected T _context;

		internal void setMachineAndContext(M machine, T context)
		{
			_machine = machine;
			_context = context;
		}

		public virtual void begin() { }
		public virtual void reason() { }
		public virtual void end() { }
	}

	/// <summary>States keyed by their type; one of them current.</summary>
	public abstract class SKMachineBase<T, S, M> where S : SKStateBase<T, M> where M : SKMachineBase<T, S, M>
	{
		protected T _context;
		private readonly Dictionary<Type, S> states = new Dictionary<Type, S>();

		public event Action onStateChanged;
		public S currentState { get; private set; }
		public S previousState { get; private set; }
		public float elapsedTimeInState;

		/// <summary>Adds initialState and begins it.</summary>
		protected SKMachineBase(T context, S initialState)
		{
			_context = context;
			addState(initialState);
			currentState = initialState;
			currentState.begin();
		}

		public void addState(S state)
		{
			state.setMachineAndContext((M)this, _context);
			states[state.GetType()] = state;
		}

		/// <summary>Counts the time in the current state and lets it reason before its update.</summary>
		protected void reason(float deltaTime)
		{
			elapsedTimeInState += deltaTime;
			currentState.reason();
		}

		/// <summary>Ends the current state and begins the added state of type R; returns it (null if its begin changed state again).</summary>
		public R changeState<R>() where R : S
		{
			if (currentState is R) return (R)currentState;
			if (!states.TryGetValue(typeof(R), out S next)) throw new Exception(GetType().Name + ": state " + typeof(R).Name + " does not exist. Did you forget to add it by calling addState?");
			currentState.end();
			previousState = currentState;
			currentState = next;
			currentState.begin();
			elapsedTimeInState = 0f;
			onStateChanged?.Invoke();
			return currentState as R;
		}
	}
	#endregion

	#region Plain machine
	public abstract class SKState<T> : SKStateBase<T, SKStateMachine<T>>
	{
		public abstract void update(float deltaTime);
	}

	public class SKStateMachine<T> : SKMachineBase<T, SKState<T>, SKStateMachine<T>>
	{
		public SKStateMachine(T context, SKState<T> initialState) : base(context, initialState) { }

		public void update(float deltaTime)
		{
			reason(deltaTime);
			currentState.update(deltaTime);
		}
	}
	#endregion

	#region Mecanim machine
	public abstract class SKMecanimState<T> : SKStateBase<T, SKMecanimStateMachine<T>>
	{
		public abstract void update(float deltaTime, AnimatorStateInfo stateInfo);
	}

	public class SKMecanimStateMachine<T> : SKMachineBase<T, SKMecanimState<T>, SKMecanimStateMachine<T>>
	{
		protected Animator _animator;

		public SKMecanimStateMachine(Animator animator, T context, SKMecanimState<T> initialState) : base(context, initialState)
		{
			_animator = animator;
		}

		/// <summary>Runs the current state with the animator's base layer state.</summary>
		public void update(float deltaTime)
		{
			reason(deltaTime);
			currentState.update(deltaTime, _animator.GetCurrentAnimatorStateInfo(0));
		}
	}
	#endregion
}
