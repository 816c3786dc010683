// Stand-in for Debug, Application, SceneManager, Screen, SystemInfo and QualitySettings: console logging and settings from environment variables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	/// <summary>Writes to the console ("[Warning] ", "[Error] " prefixes) and raises Application.logMessageReceived.</summary>
	public class Debug
	{
		static readonly object gate = new object();
		static bool? debugBuild;

		/// <summary>True unless env UNITY_DEBUG_BUILD=false; settable for tests.</summary>
		public static bool isDebugBuild
		{
			get => debugBuild ?? !string.Equals(Environment.GetEnvironmentVariable("UNITY_DEBUG_BUILD"), "false", StringComparison.OrdinalIgnoreCase);
			set => debugBuild = value;
		}
		internal static void ResetSettings() => debugBuild = null;

		public static void Log(object message) => Write(LogType.Log, message, "");
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogFormat(Object context, string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => Write(LogType.Warning, message, "");
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogWarningFormat(Object context, string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) => Write(LogType.Error, message, "");
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogErrorFormat(Object context, string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
		public static void LogException(Exception exception, Object context) => LogException(exception);

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Warning ? "[Warning] " : type == LogType.Log ? "" : "[Error] ";
			lock (gate) Console.WriteLine(prefix + text + (stackTrace.Length > 0 ? Environment.NewLine + stackTrace : ""));
			Application.Raise(text, stackTrace, type);
		}
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		/// <summary>Raised for every log, on the thread that logged.</summary>
		public static event LogCallback logMessageReceived;
		/// <summary>
		/// Every thread that logs raises this event here. Unity raises logMessageReceived only for
		/// main-thread logs and reports other threads through logMessageReceivedThreaded.
		/// </summary>
		internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

		/// <summary>The URLs given to OpenURL (nothing is opened).</summary>
		public static List<string> OpenedURLs = new List<string>();

		static RuntimePlatform? _platform;
		/// <summary>Env UNITY_PLATFORM (a RuntimePlatform name), else LinuxPlayer; settable for tests.</summary>
		public static RuntimePlatform platform
		{
			get => _platform ?? (Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), true, out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer);
			set => _platform = value;
		}
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		internal static void ResetSettings()
		{
			_platform = null;
			internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			OpenedURLs.Clear();
			Debug.ResetSettings();
		}

		/// <summary>Env UNITY_PERSISTENT_DATA_PATH, else "persistent" beside the program; made if missing.</summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(AppContext.BaseDirectory, "persistent");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string dataPath => AppContext.BaseDirectory;
		public static bool isEditor => false;
		/// <summary>
		/// These are fixed values here, where Unity reads the version and identifier from the
		/// build's player settings.
		/// </summary>
		public static string version => "1.0";
		public static string bundleIdentifier => "com.company.product";

		public static void OpenURL(string url)
		{
			OpenedURLs.Add(url);
			Debug.Log("OpenURL: " + url);
		}
		/// <summary>Quits at the end of the frame (Engine.Quit).</summary>
		public static void Quit() => Engine.quitRequested = true;

		public static void LoadLevel(string name) => LoadLevelAsync(name);
		/// <summary>
		/// The additive flag is lost: SceneLoader gets only the scene name. Unity's additive load
		/// keeps the scenes already loaded.
		/// </summary>
		public static void LoadLevelAdditive(string name) => LoadLevelAsync(name);
		public static AsyncOperation LoadLevelAsync(string name) => SceneManagement.SceneManager.LoadSceneAsync(name);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => LoadLevelAsync(name);
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 420f;
		public static bool fullScreen { get; set; } = true;
	}

	public static class SystemInfo
	{
		public static bool supportsGyroscope { get; set; }
		/// <summary>Stable per machine: a hash of the machine name.</summary>
		public static string deviceUniqueIdentifier => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
		public static string deviceModel => "Stand-in Device";
		public static string operatingSystem => Environment.OSVersion.ToString();
	}

	public static class QualitySettings
	{
		public static string[] names => new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		/// <summary>
		/// This always answers 3, with no setter. Unity answers the quality level currently in
		/// effect.
		/// </summary>
		public static int GetQualityLevel() => 3;
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	/// <summary>Scene loads go to Engine.SceneLoader, which makes the scene's objects; done at once.</summary>
	public static class SceneManager
	{
		public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
		public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);
		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (Engine.SceneLoader == null) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: no Engine.SceneLoader.");
			else Engine.SceneLoader(sceneName);
			return new AsyncOperation();
		}
	}
}
