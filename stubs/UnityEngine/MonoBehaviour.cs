// Stand-in for MonoBehaviour, coroutines and yield instructions: coroutines are IEnumerator stacks resumed by Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		internal override void OnCloned() { awoken = started = false; }

		#region Coroutines
		/// <summary>Runs the first step now; the rest in later frames.</summary>
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return Engine.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(c => c.owner == this && c.root == routine);
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(c => c.owner == this && c.method == methodName);
		public void StopAllCoroutines() => Engine.StopCoroutines(c => c.owner == this);
		#endregion

		#region Invoke
		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
		/// <summary>
		/// Unlike Unity, which rejects a repeat rate at or below 0.00001, this stub stores any rate
		/// unchecked.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) =>
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, at = Engine.now + time, rate = repeatRate });
		public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
		public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
		public bool IsInvoking() => Engine.invokes.Exists(i => i.owner == this);
		public bool IsInvoking(string methodName) => Engine.invokes.Exists(i => i.owner == this && i.method == methodName);
		#endregion

		public static void print(object message) => Debug.Log(message);
	}

	public class YieldInstruction { }

	/// <summary>A running coroutine: a stack of nested IEnumerators and what the top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string method;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal int readyFrame;
		internal double readyTime;
		internal bool done;
		internal Coroutine() { }
	}

	/// <summary>Waits in game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	/// <summary>A scene load or similar; the stand-in's are done when returned.</summary>
	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Operations here start done with progress 1, while Unity's finish over later frames.
		/// allowSceneActivation and priority are only stored; Unity holds a scene load at 0.9
		/// progress while allowSceneActivation is false.
		/// </summary>
		public bool isDone { get; internal set; } = true;
		public float progress => isDone ? 1f : 0f;
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
	}
}
