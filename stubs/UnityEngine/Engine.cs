// Stand-in for Unity's player loop and Time: Engine.Frame runs one frame of messages, coroutines and invokes in a fixed game time step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>Stand-in for Unity's player loop, driven by the host and the tests.</summary>
	public static class Engine
	{
		internal sealed class Invocation { internal MonoBehaviour owner; internal string method; internal double at; internal float rate; }
		enum Phase { Idle, Other, Coroutines, EndOfFrame }

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static double now;
		internal static int frame;
		internal static bool quitRequested;
		/// <summary>Above 0 while assets are built: new GameObjects are then not in the scene.</summary>
		[ThreadStatic] internal static int assetDepth;
		static Phase phase;

		/// <summary>Game seconds per frame (Time.deltaTime).</summary>
		public static float TimeStep { get; set; } = 0.05f;
		/// <summary>The thread of the first Engine call or of the last Reset.</summary>
		public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;
		/// <summary>Called with the scene name by Application.LoadLevel* and SceneManager.LoadScene*; makes that scene's objects.</summary>
		public static Action<string> SceneLoader;

		#region Running
		/// <summary>One frame: Start, FixedUpdate, Update, coroutines, invokes, LateUpdate, OnPostRender, end-of-frame coroutines, destroys; then time advances.</summary>
		public static void Frame()
		{
			phase = Phase.Other;
			var snap = behaviours.ToArray();
			foreach (var b in snap)
				if (Live(b) && !b.started) { b.started = true; Send(b, "Start"); }
			foreach (var msg in new[] { "FixedUpdate", "Update" })
				foreach (var b in snap) if (b.started && Live(b)) Send(b, msg);
			Resume(Phase.Coroutines);
			foreach (var i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || now < i.at - 1e-6) continue;
				if (i.rate > 0) i.at += i.rate; else invokes.Remove(i);
				if (!Alive(i.owner)) { invokes.Remove(i); continue; }
				var m = FindMethod(i.owner.GetType(), i.method, 0);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else Call(i.owner, m, null);
			}
			foreach (var b in snap) if (b.started && Live(b)) Send(b, "LateUpdate");
			foreach (var b in snap) if (b.started && Live(b) && b.GetComponent<Camera>() is Camera c && c.enabled) Send(b, "OnPostRender");
			Resume(Phase.EndOfFrame);
			phase = Phase.Other;
			for (var due = Due(); due.Length > 0; due = Due())
				foreach (var d in due) { destroyQueue.Remove(d); DestroyNow(d.obj, true); }
			if (quitRequested) Quit();
			frame++;
			now += TimeStep;
			phase = Phase.Idle;
			SpinWait.SpinUntil(() => Volatile.Read(ref pendingWork) <= 0, 10000);
			Thread.Sleep(1);
		}
		static int pendingWork;
		/// <summary>
		/// The stand-ins' background work (Parse calls, HTTP requests) is counted here: a frame ends only
		/// once none is in flight (at most 10 s of real time), so game time never runs ahead of it.
		/// </summary>
		internal static void BeginWork() { Interlocked.Increment(ref pendingWork); }
		internal static void EndWork() { Interlocked.Decrement(ref pendingWork); }

		static (Object obj, double at)[] Due() => destroyQueue.Where(d => d.at <= now + 1e-6).ToArray();

		public static void RunFrames(int frames) { for (int i = 0; i < frames; i++) Frame(); }
		public static void RunSeconds(float gameSeconds) { double end = now + gameSeconds - 1e-6; while (now < end) Frame(); }
		/// <summary>Runs frames until done() is true (checked before each frame); false when maxGameSeconds pass first.</summary>
		public static bool RunUntil(Func<bool> done, float maxGameSeconds = 60f)
		{
			double end = now + maxGameSeconds;
			while (!done())
			{
				if (now >= end) return false;
				Frame();
			}
			return true;
		}

		public static void SetFocus(bool focus) => SendAll("OnApplicationFocus", focus);
		public static void SetPause(bool paused) => SendAll("OnApplicationPause", paused);
		/// <summary>OnApplicationQuit to all, then every scene object destroyed, then PlayerPrefs saved.</summary>
		public static void Quit()
		{
			quitRequested = false;
			SendAll("OnApplicationQuit");
			foreach (var g in objects.ToArray()) if (g.transform._parent == null) DestroyNow(g, true);
			PlayerPrefs.Save();
		}
		static void SendAll(string msg, params object[] args)
		{
			foreach (var b in behaviours.ToArray()) if (Alive(b) && b.awoken && b.gameObject.activeInHierarchy) Send(b, msg, args);
		}

		/// <summary>For tests: drops every scene object without messages, clears coroutines, invokes and device records, and sets time and settings back.</summary>
		public static void Reset()
		{
			MainThreadId = Thread.CurrentThread.ManagedThreadId;
			foreach (var g in objects) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
			now = 0; frame = 0; phase = Phase.Idle; quitRequested = false;
			TimeStep = 0.05f;
			Time.timeScale = 1f;
			Application.ResetSettings();
			PlayerPrefs.Drop();
			Resources.cache.Clear();
			Input.Reset();
			SystemInfo.supportsGyroscope = false;
			Physics.gravity = new Vector3(0, -9.81f, 0);
			WebCamTexture.devices = new WebCamDevice[0];
			AndroidJavaObject.Reset();
			TouchScreenKeyboard.Last = null;
			CrashReport.lastReport = null;
			EventSystems.EventSystem.Reset();
		}
		#endregion

		#region Messages
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>A method by name on the class chain, any visibility, preferring argc parameters, then none.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			if (methods.TryGetValue((type, name, argc), out var m)) return m;
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var t = type; t != null && m == null; t = t.BaseType)
			{
				var found = t.GetMethods(all).Where(x => x.Name == name && x.GetParameters().Length <= argc).ToArray();
				m = found.FirstOrDefault(x => x.GetParameters().Length == argc) ?? found.FirstOrDefault();
			}
			return methods[(type, name, argc)] = m;
		}

		/// <summary>Sends a message; true when the behaviour has it. Exceptions are logged, as Unity does.</summary>
		internal static bool Send(MonoBehaviour b, string msg, params object[] args)
		{
			var m = FindMethod(b.GetType(), msg, args.Length);
			if (m == null) return false;
			object r = Call(b, m, args.Take(m.GetParameters().Length).ToArray());
			if (r is IEnumerator e && b.gameObject.activeInHierarchy) StartCoroutine(b, e, msg);
			return true;
		}

		static object Call(MonoBehaviour b, MethodInfo m, object[] args)
		{
			try { return m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		static bool Alive(Object o) => Object.Alive(o);
		static bool Live(MonoBehaviour b) => !b.destroyed && b.enabled && b.awoken && b.go.inScene && b.go.activeInHierarchy;

		/// <summary>Awake (once) then OnEnable if enabled.</summary>
		internal static void Wake(MonoBehaviour b)
		{
			if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
			if (b.enabled && !b.destroyed && b.go.activeInHierarchy) Send(b, "OnEnable");
		}

		/// <summary>Messages for a subtree whose activeInHierarchy just turned on (Awake, OnEnable) or off (OnDisable; coroutines stop).</summary>
		internal static void Activate(GameObject g, bool on)
		{
			foreach (var c in g.components.ToArray())
			{
				if (!(c is MonoBehaviour b)) continue;
				if (on) Wake(b);
				else
				{
					if (b.awoken && b.enabled) Send(b, "OnDisable");
					StopCoroutines(x => x.owner == b);
				}
			}
			foreach (var t in g.transform.children.ToArray()) if (t.gameObject.active) Activate(t.gameObject, on);
		}
		#endregion

		#region Destroy
		internal static void DestroyNow(Object o, bool messages)
		{
			if (!Alive(o)) return;
			if (o is GameObject g)
			{
				foreach (var c in g.components.ToArray()) if (!(c is Transform)) DestroyNow(c, messages);
				foreach (var t in g.transform.children.ToArray()) DestroyNow(t.gameObject, messages);
				g.transform._parent?.children.Remove(g.transform);
				g.transform._parent = null;
				g.transform.destroyed = true;
				objects.Remove(g);
			}
			else if (o is Component c)
			{
				if (c is Transform) { DestroyNow(c.go, messages); return; }
				if (c is MonoBehaviour b)
				{
					if (messages && Live(b)) Send(b, "OnDisable");
					if (messages && b.awoken) Send(b, "OnDestroy");
					StopCoroutines(x => x.owner == b);
					invokes.RemoveAll(i => i.owner == b);
					behaviours.Remove(b);
				}
				c.go?.components.Remove(c);
			}
			o.destroyed = true;
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (b.go == null || !b.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = b, root = routine, method = method };
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(Predicate<Coroutine> which)
		{
			foreach (var c in coroutines.Where(x => which(x)).ToArray()) { c.done = true; coroutines.Remove(c); }
		}

		/// <summary>Runs the coroutine to its next yield (nested IEnumerators run inside it).</summary>
		static void Step(Coroutine c)
		{
			while (c.stack.Count > 0 && !c.done)
			{
				var top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); break; }
				if (c.done) return;
				if (!moved) { c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.wait = y;
				// Between frames the next frame resumes it; in a frame the following one (end of frame: this one's).
				c.readyFrame = phase == Phase.Idle || (y is WaitForEndOfFrame && phase != Phase.EndOfFrame) ? frame : frame + 1;
				if (y is WaitForSeconds w) c.readyTime = now + w.seconds;
				return;
			}
			c.done = true;
			coroutines.Remove(c);
			foreach (var w in coroutines.Where(x => x.wait == c).ToArray()) Step(w);
		}

		static void Resume(Phase p)
		{
			phase = p;
			foreach (var c in coroutines.ToArray())
				if (!c.done && frame >= c.readyFrame && (c.wait is WaitForEndOfFrame) == (p == Phase.EndOfFrame) && Ready(c)) Step(c);
		}

		static bool Ready(Coroutine c)
		{
			switch (c.wait)
			{
				case WaitForSeconds _: return now >= c.readyTime - 1e-6;
				case Coroutine co: return co.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}
		#endregion
	}

	public static class Time
	{
		public static float time => (float)Engine.now;
		public static float timeSinceLevelLoad => time;
		public static float unscaledTime => time;
		public static float deltaTime => Engine.TimeStep;
		public static float unscaledDeltaTime => Engine.TimeStep;
		public static float smoothDeltaTime => Engine.TimeStep;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount => Engine.frame;
		/// <summary>Wall-clock seconds since start.</summary>
		public static float realtimeSinceStartup => (float)Engine.clock.Elapsed.TotalSeconds;
	}
}
