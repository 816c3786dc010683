// Stand-in for Input, touches, the gyroscope and the on-screen keyboard: state a test sets; per-frame events last for the next Engine.Frame only.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Input comes only from what a test sets through the Simulate methods and the settable
	/// properties, never from a device. A simulated down, up, key or touch event counts only while
	/// Engine.frame equals the frame it was simulated in.
	/// </summary>
	public static class Input
	{
		static readonly Dictionary<int, int> mouseDown = new Dictionary<int, int>(), mouseUp = new Dictionary<int, int>();
		static readonly Dictionary<KeyCode, int> keyDown = new Dictionary<KeyCode, int>();
		static readonly HashSet<int> mouseHeld = new HashSet<int>();
		static Touch[] frameTouches = new Touch[0];
		static int touchFrame = -1;

		public static Vector3 mousePosition { get; set; }
		/// <summary>At rest a phone held upright reads gravity, 1 g down its y axis.</summary>
		public static Vector3 acceleration { get; set; } = Vector3.down;
		public static Gyroscope gyro { get; private set; } = new Gyroscope();

		#region Simulation (stand-in only)
		/// <summary>GetMouseButtonDown is true during the next frame; GetMouseButton until the button goes up.</summary>
		public static void SimulateMouseButtonDown(int button) { mouseDown[button] = Engine.frame; mouseHeld.Add(button); }
		public static void SimulateMouseButtonUp(int button) { mouseUp[button] = Engine.frame; mouseHeld.Remove(button); }
		public static void SimulateKeyDown(KeyCode key) { keyDown[key] = Engine.frame; }
		/// <summary>The touches seen during the next frame.</summary>
		public static void SimulateTouches(params Touch[] touches) { frameTouches = touches; touchFrame = Engine.frame; }
		internal static void Reset()
		{
			mouseDown.Clear(); mouseUp.Clear(); keyDown.Clear(); mouseHeld.Clear();
			touchFrame = -1; mousePosition = Vector3.zero; acceleration = Vector3.down; gyro = new Gyroscope();
		}
		#endregion

		public static bool GetMouseButtonDown(int button) => mouseDown.TryGetValue(button, out int f) && f == Engine.frame;
		public static bool GetMouseButtonUp(int button) => mouseUp.TryGetValue(button, out int f) && f == Engine.frame;
		public static bool GetMouseButton(int button) => mouseHeld.Contains(button);
		public static bool GetKeyDown(KeyCode key) => keyDown.TryGetValue(key, out int f) && f == Engine.frame;
		public static Touch[] touches => touchFrame == Engine.frame ? frameTouches.ToArray() : new Touch[0];
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Vector3 userAcceleration { get; set; }
		public Quaternion attitude { get; set; } = Quaternion.identity;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	/// <summary>Open returns a keyboard whose text and state a test plays; Last is the latest opened.</summary>
	public class TouchScreenKeyboard
	{
		public static TouchScreenKeyboard Last;
		public string text { get; set; }
		public bool active { get; set; } = true;
		public bool done { get; set; }
		public bool wasCanceled { get; set; }

		/// <summary>
		/// Every argument but text is ignored, whereas Unity applies the keyboard type,
		/// autocorrection, multiline, secure, alert and placeholder settings.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true,
			bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
			=> Last = new TouchScreenKeyboard { text = text };
	}
}
