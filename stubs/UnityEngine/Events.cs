// Stand-in for UnityEngine.Events: UnityEvent is a plain list of listeners invoked in order.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	public abstract class UnityEventBase
	{
		internal List<Delegate> listeners = new List<Delegate>();
		public void RemoveAllListeners() => listeners.Clear();
		protected void Add(Delegate d) => listeners.Add(d);
		protected void Remove(Delegate d) => listeners.Remove(d);
		/// <summary>A copy with its own listener list (for Instantiate): listeners and stored calls on copied objects call the copies.</summary>
		internal UnityEventBase Copy(IDictionary<Object, Object> map)
		{
			var c = (UnityEventBase)MemberwiseClone();
			c.listeners = listeners.ConvertAll(d => d.Target is PersistentCall p && map.TryGetValue(p.target, out var t) ? (UnityAction)new PersistentCall(t, p.method, p.arguments).Invoke
				: d.Target is Object o && map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d);
			return c;
		}
		/// <summary>A call stored with the event, as a prefab keeps it: the target's method, with the argument set for it where it takes one.</summary>
		internal void AddPersistentCall(Object target, MethodInfo method, object[] arguments) => Add((UnityAction)new PersistentCall(target, method, arguments).Invoke);
	}

	/// <summary>A stored call (one without the event's own arguments, as a button's click has none).</summary>
	internal sealed class PersistentCall
	{
		internal readonly Object target;
		internal readonly MethodInfo method;
		internal readonly object[] arguments;
		internal PersistentCall(Object target, MethodInfo method, object[] arguments) { this.target = target; this.method = method; this.arguments = arguments; }
		internal void Invoke() => method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments, null);
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => Add(call);
		public void RemoveListener(UnityAction call) => Remove(call);
		public void Invoke() { foreach (UnityAction d in listeners.ToArray()) d(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => Add(call);
		public void RemoveListener(UnityAction<T0> call) => Remove(call);
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> d in listeners.ToArray()) d(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => Add(call);
		public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> d in listeners.ToArray()) d(arg0, arg1); }
	}
}
