// Stand-in for UnityEngine.Events: UnityEvent is a plain list of listeners invoked in order.
using System;
using System.Collections.Generic;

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
		/// <summary>A copy with its own listener list (for Instantiate): listeners on copied objects call the copies.</summary>
		internal UnityEventBase Copy(IDictionary<Object, Object> map)
		{
			var c = (UnityEventBase)MemberwiseClone();
			c.listeners = listeners.ConvertAll(d => d.Target is Object o && map.TryGetValue(o, out var m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d);
			return c;
		}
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
