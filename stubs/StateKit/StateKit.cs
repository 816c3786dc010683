// Stand-in for Prime31 StateKit: own small state machines (one keyed by state type; the Mecanim one hands each update the animator's state).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.StateKit
{
	#region Plain machine
	public abstract class SKState<T>
	{
		protected SKStateMachine<T> _machine;
		protected T _context;

		internal void setMachineAndContext(SKStateMachine<T> machine, T context)
		{
			_machine = machine;
			_context = context;
		}

		public virtual void begin() { }
		public virtual void reason() { }
		public abstract void update(float deltaTime);
		public virtual void end() { }
	}

	public class SKStateMachine<T>
	{
		protected T _context;
		private readonly Dictionary<Type, SKState<T>> states = new Dictionary<Type, SKState<T>>();

		public event Action onStateChanged;
		public SKState<T> currentState { get; private set; }
		public SKState<T> previousState { get; private set; }
		public float elapsedTimeInState;

		/// <summary>Adds initialState and begins it.</summary>
		public SKStateMachine(T context, SKState<T> initialState)
		{
			_context = context;
			addState(initialState);
			currentState = initialState;
			currentState.begin();
		}

		public void addState(SKState<T> state)
		{
			state.setMachineAndContext(this, _context);
			states[state.GetType()] = state;
		}

		public void update(float deltaTime)
		{
			elapsedTimeInState += deltaTime;
			currentState.reason();
			currentState.update(deltaTime);
		}

		/// <summary>Ends the current state and begins the added state of type R; returns it.</summary>
		public R changeState<R>() where R : SKState<T>
		{
			if (currentState is R) return (R)currentState;
			if (!states.TryGetValue(typeof(R), out SKState<T> next)) throw new Exception(GetType().Name + ": state " + typeof(R).Name + " does not exist. Did you forget to add it by calling addState?");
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

	#region Mecanim machine
	public abstract class SKMecanimState<T>
	{
		protected SKMecanimStateMachine<T> _machine;
		protected T _context;

		internal void setMachineAndContext(SKMecanimStateMachine<T> machine, T context)
		{
			_machine = machine;
			_context = context;
		}

		public virtual void begin() { }
		public virtual void reason() { }
		public abstract void update(float deltaTime, AnimatorStateInfo stateInfo);
		public virtual void end() { }
	}

	public class SKMecanimStateMachine<T>
	{
		protected T _context;
		protected Animator _animator;
		private readonly Dictionary<Type, SKMecanimState<T>> states = new Dictionary<Type, SKMecanimState<T>>();

		public event Action onStateChanged;
		public SKMecanimState<T> currentState { get; private set; }
		public SKMecanimState<T> previousState { get; private set; }
		public float elapsedTimeInState;

		/// <summary>Adds initialState and begins it.</summary>
		public SKMecanimStateMachine(Animator animator, T context, SKMecanimState<T> initialState)
		{
			_animator = animator;
			_context = context;
			addState(initialState);
			currentState = initialState;
			currentState.begin();
		}

		public void addState(SKMecanimState<T> state)
		{
			state.setMachineAndContext(this, _context);
			states[state.GetType()] = state;
		}

		/// <summary>Runs the current state with the animator's base layer state.</summary>
		public void update(float deltaTime)
		{
			elapsedTimeInState += deltaTime;
			currentState.reason();
			currentState.update(deltaTime, _animator.GetCurrentAnimatorStateInfo(0));
		}

		/// <summary>Ends the current state and begins the added state of type R; returns it.</summary>
		public R changeState<R>() where R : SKMecanimState<T>
		{
			if (currentState is R) return (R)currentState;
			if (!states.TryGetValue(typeof(R), out SKMecanimState<T> next)) throw new Exception(GetType().Name + ": state " + typeof(R).Name + " does not exist. Did you forget to add it by calling addState?");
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
}
