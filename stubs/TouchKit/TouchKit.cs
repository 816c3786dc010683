// Stand-in for prime31's TouchKit: no screen; a test plays a gesture (TouchKit.Simulate*), which feeds its touches to every enabled recognizer and fires the matching ones.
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

/// <summary>One finger on the screen.</summary>
public class TKTouch
{
	public int fingerId;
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

	public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
	{
		if (!recognizers.Contains(recognizer)) recognizers.Add(recognizer);
	}

	public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer) { recognizers.Remove(recognizer); }

	public static void removeAllGestureRecognizers() { recognizers.Clear(); }

	#region Stand-in hooks: a test plays the screen
	/// <summary>A finger moves from one point to another over duration seconds; swipe recognizers for dir fire.</summary>
	public static void SimulateSwipe(TKSwipeDirection dir, Vector2 from, Vector2 to, float duration)
	{
		const int steps = 5;
		var points = new Vector2[steps + 1];
		for (int i = 0; i <= steps; i++) points[i] = from + (to - from) * ((float)i / steps);
		Play(points, duration / steps, false, r => (r as TKSwipeRecognizer)?.Recognize(dir) ?? false);
	}

	/// <summary>A finger touches at and lifts; tap recognizers fire.</summary>
	public static void SimulateTap(Vector2 at)
	{
		Play(new[] { at, at }, 0.1f, false, r => (r as TKTapRecognizer)?.Recognize() ?? false);
	}

	/// <summary>A finger rests at and lifts; long press recognizers fire while it rests.</summary>
	public static void SimulateLongPress(Vector2 at)
	{
		Play(new[] { at, at }, 1f, true, r => r is TKLongPressRecognizer);
	}

	/// <summary>Feeds began (first point), moved (inner points), ended (last point) to each enabled recognizer (moves and end only if it took the touch); fires those fire() accepts, just before the end when whileDown.</summary>
	private static void Play(Vector2[] points, float stepTime, bool whileDown, Func<TKAbstractGestureRecognizer, bool> fire)
	{
		foreach (TKAbstractGestureRecognizer r in recognizers.ToArray())
		{
			if (!r.enabled) continue;
			bool fires = fire(r);
			var touch = new TKTouch { position = points[0], phase = TouchPhase.Began };
			bool tracking = r.Touches(touch);
			for (int i = 1; i < points.Length; i++)
			{
				touch.deltaPosition = points[i] - touch.position;
				touch.deltaTime = stepTime;
				touch.position = points[i];
				touch.phase = i < points.Length - 1 ? TouchPhase.Moved : TouchPhase.Ended;
				if (touch.phase == TouchPhase.Ended && whileDown && fires) r.Fire();
				if (tracking) r.Touches(touch);
				else r.location = touch.position;
			}
			if (!whileDown && fires) r.Fire();
		}
	}
	#endregion
}

/// <summary>Base of every recognizer: gets the touches of each gesture while enabled.</summary>
public abstract class TKAbstractGestureRecognizer
{
	public bool enabled = true;
	internal Vector2 location;

	/// <summary>Where the gesture's finger is (was, once lifted).</summary>
	public Vector2 touchLocation() { return location; }

	/// <summary>A finger came down; true to keep getting its moves and its end.</summary>
	protected virtual bool touchesBegan(List<TKTouch> touches) { return true; }
	protected virtual void touchesMoved(List<TKTouch> touches) { }
	protected virtual void touchesEnded(List<TKTouch> touches) { }

	/// <summary>Raises the recognizer's gestureRecognizedEvent.</summary>
	internal virtual void Fire() { }

	internal bool Touches(TKTouch touch)
	{
		location = touch.position;
		var touches = new List<TKTouch> { touch };
		switch (touch.phase)
		{
			case TouchPhase.Began: return touchesBegan(touches);
			case TouchPhase.Moved: touchesMoved(touches); return true;
			default: touchesEnded(touches); return false;
		}
	}
}

public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
	private readonly TKSwipeDirection swipesToDetect;

	public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
	public TKSwipeDirection completedSwipeDirection { get; private set; }

	public TKSwipeRecognizer() : this(TKSwipeDirection.All) { }

	/// <summary>Fires only for swipes within the given direction(s).</summary>
	public TKSwipeRecognizer(TKSwipeDirection direction) { swipesToDetect = direction; }

	internal bool Recognize(TKSwipeDirection dir)
	{
		if (dir == TKSwipeDirection.None || (swipesToDetect & dir) != dir) return false;
		completedSwipeDirection = dir;
		return true;
	}

	internal override void Fire() { gestureRecognizedEvent?.Invoke(this); }
}

public class TKTapRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKTapRecognizer> gestureRecognizedEvent;

	/// <summary>When set, taps over UI (EventSystem) are ignored.</summary>
	public bool ignoreUiTouches { get; set; }

	internal bool Recognize()
	{
		return !(ignoreUiTouches && EventSystem.current != null && EventSystem.current.IsPointerOverGameObject());
	}

	internal override void Fire() { gestureRecognizedEvent?.Invoke(this); }
}

public class TKLongPressRecognizer : TKAbstractGestureRecognizer
{
	public event Action<TKLongPressRecognizer> gestureRecognizedEvent;

	internal override void Fire() { gestureRecognizedEvent?.Invoke(this); }
}
