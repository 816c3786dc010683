using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Parse;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game in this process as the host does, on a device data folder of its own, and
/// restarts it as a new process would: every static of the game and of the SDK stand-ins starts
/// over, while the data folder (save files, PlayerPrefs, the Parse stand-in's store) stays.
/// </summary>
public static unsafe class Game
{
	public static readonly string DataPath = Path.Combine(AppContext.BaseDirectory, "device-data");
	public static readonly List<string> Logs = new List<string>();
	private static Stubs.StatusServer status;

	[ModuleInitializer]
	internal static void SetDataFolder()
	{
		Directory.CreateDirectory(DataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
		Application.logMessageReceived += (message, stack, type) => { lock (Logs) Logs.Add(message); };
	}

	/// <summary>
	/// A new device: no data, no Parse rows, no objects; the status server answering.
	/// </summary>
	public static void Fresh()
	{
		Engine.Reset();
		ResetStatics();
		ParseServer.Reset();
		foreach (string file in Directory.GetFiles(DataPath)) File.Delete(file);
		foreach (string dir in Directory.GetDirectories(DataPath)) Directory.Delete(dir, true);
		Engine.Reset();
		lock (Logs) Logs.Clear();
		StatusOnline(true);
	}

	/// <summary>
	/// The status server the network probe asks; down, the device looks offline.
	/// </summary>
	public static void StatusOnline(bool online)
	{
		if (status != null) status.Dispose();
		status = online ? new Stubs.StatusServer() : null;
		Stubs.HostMap.Set("status.dev.app.example", online ? status.HostAndPort : "127.0.0.1:1");
	}

	/// <summary>
	/// Builds the main scene as the host does.
	/// </summary>
	public static void Start()
	{
		MainScene.Build();
	}

	/// <summary>
	/// Quits and starts again on the same data folder.
	/// </summary>
	public static void Restart()
	{
		Engine.Quit();
		ResetStatics();
		Engine.Reset();
		lock (Logs) Logs.Clear();
		Start();
	}

	/// <summary>
	/// Quits and starts again as another device on the same Parse server: this device's files (all
	/// but the Parse stand-in's store) are put aside as device `from`, and those of device `to` come
	/// back (none yet: a new device).
	/// </summary>
	public static void SwitchDevice(string from, string to)
	{
		Engine.Quit();
		string devices = Path.Combine(DataPath, "devices");
		string aside = Path.Combine(devices, from), back = Path.Combine(devices, to);
		Directory.CreateDirectory(aside);
		// Everything of the device goes aside, but the Parse server's store, which the devices share.
		string server = Path.Combine(DataPath, "stand-ins", "parse-server.json");
		File.Move(server, Path.Combine(DataPath, "parse-server.json"));
		foreach (string path in Directory.GetFileSystemEntries(DataPath).Where(p => p != devices && !p.EndsWith("parse-server.json")))
		{
			Directory.Move(path, Path.Combine(aside, Path.GetFileName(path)));
		}
		if (Directory.Exists(back))
		{
			foreach (string path in Directory.GetFileSystemEntries(back)) Directory.Move(path, Path.Combine(DataPath, Path.GetFileName(path)));
		}
		Directory.CreateDirectory(Path.GetDirectoryName(server));
		File.Move(Path.Combine(DataPath, "parse-server.json"), server);
		ResetStatics();
		ParseUser.LogOut();
		Engine.Reset();
		lock (Logs) Logs.Clear();
		Start();
	}

	/// <summary>
	/// A player past the tutorial (checkpoint 4), started again and logged in.
	/// </summary>
	public static void ReturningPlayer()
	{
		Fresh();
		Start();
		Xunit.Assert.True(RunUntil(() => Logged("Logged in.")));
		RunUntil(() => false, 5);
		UserModel.CurrentUser.TutorialCheckpoint = 4;
		Restart();
		Xunit.Assert.True(RunUntil(() => Logged("Logged in.")));
		Xunit.Assert.False(Logged("Loading scene Tutorial"));
	}

	public static bool RunUntil(Func<bool> done, float gameSeconds = 60f)
	{
		return Engine.RunUntil(done, gameSeconds);
	}

	/// <summary>
	/// A finger on the screen, a frame at a time: down at the first point, moving evenly through the
	/// others over the seconds given and lifted at the last; one point is a finger resting there.
	/// </summary>
	public static void Touch(float seconds, params Vector2[] path)
	{
		if (path.Length == 1) path = new[] { path[0], path[0] };
		int frames = Math.Max(1, (int)Math.Round(seconds / Engine.TimeStep));
		Vector2 last = path[0];
		for (int f = 0; f <= frames; f++)
		{
			float along = (path.Length - 1) * (float)f / frames;
			int leg = Math.Min((int)along, path.Length - 2);
			Vector2 at = Vector2.Lerp(path[leg], path[leg + 1], along - leg);
			TouchPhase phase = f == 0 ? TouchPhase.Began : f == frames ? TouchPhase.Ended : at == last ? TouchPhase.Stationary : TouchPhase.Moved;
			Input.SimulateTouches(new Touch { position = at, deltaPosition = at - last, deltaTime = f == 0 ? 0f : Engine.TimeStep, phase = phase });
			Engine.Frame();
			last = at;
		}
	}

	/// <summary>
	/// A finger's tap on a button, which reaches only what shows: the button active and interactable,
	/// and every menu or canvas group holding it shown.
	/// </summary>
	public static void Tap(UnityEngine.UI.Button button)
	{
		Xunit.Assert.True(button != null && button.gameObject.activeInHierarchy && button.interactable, "The button is not on the screen.");
		for (Transform t = button.transform; t != null; t = t.parent)
		{
			CanvasGroup group = t.GetComponent<CanvasGroup>();
			Xunit.Assert.True(t.GetComponent<MenuVisibility>()?.IsVisible() != false && (group == null || group.interactable && group.blocksRaycasts), button.name + " is under " + t.name + ", which is hidden.");
		}
		button.onClick.Invoke();
	}

	/// <summary>
	/// Taps the button on the object of that name (a path, as GameObject.Find takes it).
	/// </summary>
	public static void Tap(string name)
	{
		Tap(GameObject.Find(name)?.GetComponent<UnityEngine.UI.Button>());
	}

	public static bool Logged(string text)
	{
		lock (Logs) return Logs.Any(l => l.Contains(text));
	}

	/// <summary>
	/// Every static field of the game's types and of the SDK stand-ins back to its initial value,
	/// as in a new process. The engine and the Parse stand-in reset themselves.
	/// </summary>
	private static void ResetStatics()
	{
		IEnumerable<Type> types = typeof(UserModel).Assembly.GetTypes().Concat(typeof(Mixpanel).Assembly.GetTypes()
			.Where(t => t.Namespace == null || !(t.Namespace.StartsWith("UnityEngine") || t.Namespace == "Parse" || t.Namespace == "Stubs")));
		foreach (Type type in types.Where(t => !t.ContainsGenericParameters))
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!field.IsLiteral && !field.IsInitOnly)
				{
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
			}
			// The runtime runs a type initializer once; calling its code again starts the statics over.
			if (type.TypeInitializer != null)
			{
				((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
			}
		}
	}
}
