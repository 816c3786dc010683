// Stand-in for DOTween (DG.Tweening): own linear tweens, stepped by a hidden "[DOTween]" MonoBehaviour in game time.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<T>();
	public delegate void DOSetter<T>(T pNewValue);

	/// <summary>A running tween: waits its delay, reads its start value, reaches its end value linearly over its duration, then calls OnComplete once.</summary>
	public abstract class Tween
	{
		internal float duration;
		internal float delay;
		internal float elapsed;
		internal bool started;
		internal UnityEngine.Object target;
		internal TweenCallback onComplete;

		/// <summary>Reads the start values (first step after the delay).</summary>
		internal abstract void Begin();

		/// <summary>Sets the values at t (0..1).</summary>
		internal abstract void Apply(float t);

		/// <summary>One frame; true when the tween has finished.</summary>
		internal bool Step(float deltaTime)
		{
			if (delay > 0f)
			{
				delay -= deltaTime;
				if (delay > 0f) return false;
				deltaTime = -delay;
			}
			if (!started)
			{
				started = true;
				Begin();
			}
			elapsed += deltaTime;
			float t = duration <= 0f ? 1f : Math.Min(1f, elapsed / duration);
			Apply(t);
			if (t < 1f) return false;
			onComplete?.Invoke();
			return true;
		}

		internal static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

		internal static Color Lerp(Color a, Color b, float t)
		{
			return new Color(Lerp(a.r, b.r, t), Lerp(a.g, b.g, t), Lerp(a.b, b.b, t), Lerp(a.a, b.a, t));
		}

		internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
		internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }
	}

	public abstract class Tweener : Tween { }

	/// <summary>Tweens one value through a getter and a setter.</summary>
	internal sealed class ValueTweener<T> : Tweener
	{
		private readonly DOGetter<T> getter;
		private readonly DOSetter<T> setter;
		private readonly Func<T, T, float, T> lerp;
		private readonly T end;
		private T start;

		internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp)
		{
			this.getter = getter;
			this.setter = setter;
			this.end = end;
			this.duration = duration;
			this.lerp = lerp;
		}

		internal override void Begin() { start = getter(); }
		internal override void Apply(float t) { setter(t >= 1f ? end : lerp(start, end, t)); }
	}

	public static class DOTween
	{
		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) { return Play(null, getter, setter, endValue, duration, Tween.Lerp); }
		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) { return Play(null, getter, setter, endValue, duration, Tween.Lerp); }

		internal static Tweener Play<T>(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			var tween = new ValueTweener<T>(getter, setter, endValue, duration, lerp);
			tween.target = target;
			TweenRunner.Add(tween);
			return tween;
		}
	}

	/// <summary>The hidden object that steps every tween once per frame.</summary>
	internal sealed class TweenRunner : MonoBehaviour
	{
		private static TweenRunner runner;
		private static readonly List<Tween> tweens = new List<Tween>();

		internal static void Add(Tween tween)
		{
			if (runner == null)
			{
				// A new scene (or none yet): tweens of the old one are gone with their targets.
				tweens.Clear();
				runner = new GameObject("[DOTween]").AddComponent<TweenRunner>();
			}
			tweens.Add(tween);
		}

		private void Update()
		{
			foreach (Tween tween in tweens.ToArray())
			{
				bool done = true;
				// A tween whose target was destroyed is killed, as DOTween's safe mode does.
				if (ReferenceEquals(tween.target, null) || tween.target != null)
				{
					try { done = tween.Step(Time.deltaTime); }
					catch (Exception e) { Debug.LogException(e); }
				}
				if (done) tweens.Remove(tween);
			}
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) { return DOTween.Play(target, () => target.alpha, a => target.alpha = a, endValue, duration, Tween.Lerp); }
		public static Tweener DOFade(this Graphic target, float endValue, float duration) { return DOTween.Play(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Tween.Lerp); }
		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) { return DOTween.Play(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Tween.Lerp); }
		public static Tweener DOMoveY(this Transform target, float endValue, float duration) { return DOTween.Play(target, () => target.position.y, y => target.position = new Vector3(target.position.x, y, target.position.z), endValue, duration, Tween.Lerp); }
		public static Tweener DOMoveZ(this Transform target, float endValue, float duration) { return DOTween.Play(target, () => target.position.z, z => target.position = new Vector3(target.position.x, target.position.y, z), endValue, duration, Tween.Lerp); }
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) { return DOTween.Play(target, () => target.localPosition.y, y => target.localPosition = new Vector3(target.localPosition.x, y, target.localPosition.z), endValue, duration, Tween.Lerp); }
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) { return DOTween.Play(target, () => target.localScale, s => target.localScale = s, endValue, duration, Tween.Lerp); }
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) { return DOTween.Play(target, () => target.anchoredPosition, p => target.anchoredPosition = p, endValue, duration, Tween.Lerp); }

		/// <summary>Turns the shortest way to the given euler angles.</summary>
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Play(target, () => target.eulerAngles, e => target.eulerAngles = e, endValue, duration, (a, b, t) =>
				new Vector3(a.x + DeltaAngle(a.x, b.x) * t, a.y + DeltaAngle(a.y, b.y) * t, a.z + DeltaAngle(a.z, b.z) * t));
		}

		public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Play(target, () => target.value, v => target.value = snapping ? (float)Math.Round(v) : v, endValue, duration, Tween.Lerp);
		}

		private static Color WithAlpha(Color c, float a) { return new Color(c.r, c.g, c.b, a); }

		internal static float DeltaAngle(float from, float to)
		{
			float d = (to - from) % 360f;
			if (d > 180f) d -= 360f;
			if (d < -180f) d += 360f;
			return d;
		}
	}
}
