// Stand-in for the device's Java side and camera: AndroidJavaObject records every call for tests; WebCamTexture plays nothing.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	/// <summary>One recorded Java call.</summary>
	public sealed class AndroidCall
	{
		public string className, method;
		public object[] args;
		public int threadId;
		public override string ToString() => className + "." + method + "(" + string.Join(", ", args) + ")";
	}

	/// <summary>Records every call in Calls; Call&lt;T&gt; answers what a test gave SetResult, else "" for a string (as the push helper's getStashedPushMessage with nothing stashed) or default(T).</summary>
	public class AndroidJavaObject : IDisposable
	{
		public static readonly List<AndroidCall> Calls = new List<AndroidCall>();
		static readonly Dictionary<string, object> results = new Dictionary<string, object>();
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		/// <summary>What Call&lt;T&gt;/CallStatic&lt;T&gt;/GetStatic&lt;T&gt; of that method or field answer.</summary>
		public static void SetResult(string method, object value) { lock (Calls) results[method] = value; }
		internal static void Reset() { lock (Calls) { Calls.Clear(); results.Clear(); } }

		T Record<T>(string method, object[] args)
		{
			lock (Calls)
			{
				Calls.Add(new AndroidCall { className = className, method = method, args = args ?? new object[0], threadId = Thread.CurrentThread.ManagedThreadId });
				if (results.TryGetValue(method, out var v)) return (T)v;
			}
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + method) : typeof(T) == typeof(string) ? (T)(object)"" : default;
		}

		public void Call(string methodName, params object[] args) => Record<object>(methodName, args);
		public T Call<T>(string methodName, params object[] args) => Record<T>(methodName, args);
		public void CallStatic(string methodName, params object[] args) => Record<object>(methodName, args);
		public T CallStatic<T>(string methodName, params object[] args) => Record<T>(methodName, args);
		/// <summary>An AndroidJavaObject standing for the field (e.g. "currentActivity"), unless a result was set.</summary>
		public T GetStatic<T>(string fieldName) => Record<T>(fieldName, null);
		public void SetStatic<T>(string fieldName, T value) => Record<object>(fieldName, new object[] { value });
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public struct WebCamDevice
	{
		public WebCamDevice(string name, bool isFrontFacing) { this.name = name; this.isFrontFacing = isFrontFacing; }
		public string name { get; }
		public bool isFrontFacing { get; }
	}

	/// <summary>devices is empty unless a test sets it; Play only sets isPlaying.</summary>
	public class WebCamTexture : Texture
	{
		public static WebCamDevice[] devices { get; set; } = new WebCamDevice[0];
		public string deviceName { get; set; }
		public bool isPlaying { get; private set; }
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
		{
			this.deviceName = deviceName;
			width = requestedWidth;
			height = requestedHeight;
		}
		public void Play() => isPlaying = true;
		public void Stop() => isPlaying = false;
	}
}
