// Stand-in for prime31's TouchKit: the TouchKit object hands each frame's screen touches (Input.touches) to every enabled recognizer, which judges the finger's path and time itself.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[Flags]
public enum TKSwipeDirection
{
	None = 0,
	Left = 1 << 0,
	Right = 1 << 1,
	Up = 1 << 2,
	Down = 1 << 3,
	UpLeft = Up | Left,
	UpRight = Up | Right,
	DownLeft = Down | Left,
	DownRight = Down | Right,
	All = Left | Right | Up | Down
}

/// <summary>One finger on the screen during a frame.</summary>
public class TKTouch
{
	public Vector2 position;
	public Vector2 deltaPosition;
	public float deltaTime;
	public TouchPhase phase;
}

public class TouchKit : MonoBehaviour
{
	private static TouchKit _instance;
	// Kept outside the instance so recognizers the game registers once survive a new scene.
	private static readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();

	public static TouchKit instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<TouchKit>();
				if (_instance == null) _instance = new GameObject("TouchKit").AddComponent<TouchKit>();
			}
			return _instance;
		}
	}

	/// <summary>From the screen's dpi (72 when the screen reports none).</summary>
	public float ScreenPixelsPerCm { get { return (Screen.dpi > 0f ? Screen.dpi : 72f) / 2.54f; } }

	/// <summary>The first recognizer brings the TouchKit object, whose Update reads the touches.</summary>
	public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
	{
		if (!recognizers.Contains(recognizer)) recognizers.Add(recognizer);
		_ = instance;
	}

	private void Update()
	{
		foreach (Touch touch in Input.touches)
		{
			var tkTouch = new TKTouch { position = touch.position, deltaPosition = touch.deltaPosition, deltaTime = touch.deltaTime, phase = touch.phase };
			foreach (TKAbstractGestureRecognizer r in recognizers.ToArray())
			{
				if (r.enabled) r.Touches(tkTouch);
			}
		}
	}
}

/// <summary>Base of every recognizer: follows the finger that came down while it was enabled, until it lifts.</summary>
public abstract class TKAbstractGestureRecognizer
{
	public bool enabled = true;
	private Vector2 location;
	private bool tracking;

	/// <summary>Where the finger came down, the seconds since, and the farthest it has been from there (cm).</summary>
	protected Vector2 startPosition;
	protected float elapsed;
	protected float farthestCm;

	/// <summary>Where the gesture's finger is (was, once lifted).</summary>
	public Vector2 touchLocation() { return location; }

	/// <summary>A finger came down; true to get its moves (and rests) and its lift.</summary>
	protected abstract bool touchesBegan(List<TKTouch> touches);
	protected abstract void touchesMoved(List<TKTouch> touches);
	protected abstract void touchesEnded(List<TKTouch> touches);

	internal void Touches(TKTouch touch)
	{
		location = touch.position;
		var touches = new List<TKTouch> { touch };
		if (touch.phase == TouchPhase.Began)
		{
			startPosition = touch.position;
			elapsed = farthestCm = 0f;
			tracking = touchesBegan(touches);
			return;
		}
		if (!tracking) return;
		elapsed += touch.deltaTime;
		farthestCm = Mathf.Max(farthestCm, (touch.position - startPosition).magnitude / TouchKit.instance.ScreenPixelsPerCm);
		if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) touchesMoved(touches);
		else
		{
			tracking = false;
			touchesEnded(touches);
		}
	}
}

/// <summary>A finger that lifts within half a second, at least a centimetre from where it came down; its direction the nearest of eight.</summary>
public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
	private const float MaximumSeconds = 0.5f, MinimumCm = 1f;
	// Counterclockwise from the right, a 45-degree sector each.
	private static readonly TKSwipeDirection[] Compass = { TKSwipeDirection.Right, TKSwipeDirection.UpRight, TKSwipeDirection.Up, TKSwipeDirection.UpLeft,
		TKSwipeDirection.Left, TKSwipeDirection.DownLeft, TKSwipeDirection.Down, TKSwipeDirection.DownRight };
	private readonly TKSwipeDirection swipesToDetect;

	public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
	public TKSwipeDirection completedSwipeDirection { get; private set; }

	public TKSwipeRecognizer() : this(TKSwipeDirection.All) { }

	/// <summary>Fires only for swipes within the given direction(s).</summary>
	public TKSwipeRecognizer(TKSwipeDirection direction) { swipesToDetect = direction; }

	protected override bool touchesBegan(List<TKTouch> touches) { return true; }
	protected override void touchesMoved(List<TKTouch> touches) { }

	protected override void touchesEnded(List<TKTouch> touches)
	{
		Vector2 path = touches[0].position - startPosition;
		if (elapsed > MaximumSeconds || path.magnitude / TouchKit.instance.ScreenPixelsPerCm < MinimumCm) return;
		TKSwipeDirection direction = Compass[(int)Math.Round(Math.Atan2(path.y, path.x) / (Math.PI / 4)) & 7];
		if ((swipesToDetect & direction) != direction) return;
		completedSwipeDirection = direction;
		gestureRecognizedEvent?.Invoke(this);
	}
}

/// <summary>A finger that stays within half a centimetre and lifts within half a second.</summary>
public class TKTapRecognizer : TKAbstractGestureRecognizer
{
	private const float MaximumSeconds = 0.5f, MaximumCm = 0.5f;

	public event Action<TKTapRecognizer> gestureRecognizedEvent;

	/// <summary>When set, taps over UI (EventSystem) are ignored.</summary>
	public bool ignoreUiTouches { get; set; }

	protected override bool touchesBegan(List<TKTouch> touches) { return true; }
	protected override void touchesMoved(List<TKTouch> touches) { }

	protected override void touchesEnded(List<TKTouch> touches)
	{
		if (elapsed > MaximumSeconds || farthestCm > MaximumCm) return;
		if (ignoreUiTouches && EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()) return;
		gestureRecognizedEvent?.Invoke(this);
	}
}

/// <summary>A finger that has rested half a second within half a centimetre; fires once, while it rests.</summary>
public class TKLongPressRecognizer : TKAbstractGestureRecognizer
{
	private const float MinimumSeconds = 0.5f, MaximumCm = 0.5f;
	private bool fired;

	public event Action<TKLongPressRecognizer> gestureRecognizedEvent;

	protected override bool touchesBegan(List<TKTouch> touches)
	{
		fired = false;
		return true;
	}

	protected override void touchesMoved(List<TKTouch> touches)
	{
		if (fired || elapsed < MinimumSeconds || farthestCm > MaximumCm) return;
		fired = true;
		gestureRecognizedEvent?.Invoke(this);
	}

	protected override void touchesEnded(List<TKTouch> touches) { }
}
