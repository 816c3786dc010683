using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The apple game's throw gesture: one finger's path cut into up and down segments. Reports the
/// finger's position as it moves and the whole swipe when the finger lifts.
/// </summary>
public class ThrowSwipeHandler : TKAbstractGestureRecognizer
{
	public class SwipeSegment
	{
		public TKSwipeDirection direction { get; set; }
		public Vector2 start;
		public Vector2 end;
		/// <summary>
		/// Seconds from the finger coming down to the segment's last point.
		/// </summary>
		public float time;
	}

	public event Action<ThrowSwipeHandler> gestureRecognizedEvent;
	public event Action<Vector2> touchUpdatedEvent;

	public List<SwipeSegment> SwipeSegments = new List<SwipeSegment>();

	/// <summary>
	/// Seconds from the finger coming down to lifting.
	/// </summary>
	public float swipeDuration;

	/// <summary>
	/// A finger throws only while the apple game allows throws and the player has apples (the game
	/// turns the TouchyManager's object off when the last is thrown, but on at its start whatever
	/// the count).
	/// </summary>
	protected override bool touchesBegan(List<TKTouch> touches)
	{
		TouchyManager touchy = SA_Singleton<TouchyManager>.instance;
		if (!touchy.AllowThrows || !touchy.gameObject.activeSelf || UserModel.CurrentUser.AppleCount <= 0)
		{
			return false;
		}
		SwipeSegments.Clear();
		swipeDuration = 0f;
		if (touchUpdatedEvent != null)
		{
			touchUpdatedEvent(touches[0].position);
		}
		return true;
	}

	protected override void touchesMoved(List<TKTouch> touches)
	{
		Track(touches[0]);
		if (touchUpdatedEvent != null)
		{
			touchUpdatedEvent(touches[0].position);
		}
	}

	protected override void touchesEnded(List<TKTouch> touches)
	{
		Track(touches[0]);
		if (SwipeSegments.Count > 0 && gestureRecognizedEvent != null)
		{
			gestureRecognizedEvent(this);
		}
	}

	/// <summary>
	/// Extends the last segment, or starts a new one where the finger turned. Directions count y
	/// down the screen, as the apple game reads them: its throw, a Down segment, is the finger
	/// flicked up toward the monster, and the Up segment before it the pull back.
	/// </summary>
	private void Track(TKTouch touch)
	{
		swipeDuration += touch.deltaTime;
		if (touch.deltaPosition == Vector2.zero)
		{
			return;
		}
		TKSwipeDirection direction = touch.deltaPosition.y >= 0f ? TKSwipeDirection.Down : TKSwipeDirection.Up;
		SwipeSegment segment = SwipeSegments.Count > 0 ? SwipeSegments[SwipeSegments.Count - 1] : null;
		if (segment == null || segment.direction != direction)
		{
			segment = new SwipeSegment();
			segment.direction = direction;
			segment.start = touch.position - touch.deltaPosition;
			SwipeSegments.Add(segment);
		}
		segment.end = touch.position;
		segment.time = swipeDuration;
	}
}
