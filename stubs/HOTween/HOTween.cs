// Stand-in for HOTween (Holoville.HOTween): tweens named fields/properties by reflection on DOTween's stand-in loop.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
	public static class HOTween
	{
		/// <summary>Tweens each property named in parms on target from its current value to the given end value over duration seconds.</summary>
		public static Tweener To(object target, float duration, TweenParms parms)
		{
			var tweener = new Tweener(target, duration, parms);
			DG.Tweening.TweenRunner.Add(tweener);
			return tweener;
		}
	}

	public class TweenParms
	{
		internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal float delay;
		internal TweenDelegate.TweenCallbackWParms onComplete;
		internal object[] onCompleteParms;

		public TweenParms Prop(string propName, object endValue)
		{
			props.Add(new KeyValuePair<string, object>(propName, endValue));
			return this;
		}

		public TweenParms Delay(float delay)
		{
			this.delay = delay;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms function, params object[] parms)
		{
			onComplete = function;
			onCompleteParms = parms;
			return this;
		}
	}

	public class TweenDelegate
	{
		public delegate void TweenCallbackWParms(TweenEvent e);
	}

	public class TweenEvent
	{
		public object[] parms { get; private set; }

		internal TweenEvent(object[] parms) { this.parms = parms; }
	}

	/// <summary>One HOTween tween; "alpha" on an object without such a member tweens the alpha of its color.</summary>
	public class Tweener : DG.Tweening.Tweener
	{
		private readonly object targetObject;
		private readonly List<Prop> props = new List<Prop>();

		private class Prop
		{
			public Func<object> get;
			public Action<object> set;
			public object from;
			public object to;
		}

		internal Tweener(object target, float duration, TweenParms parms)
		{
			targetObject = target;
			this.target = target as UnityEngine.Object;
			this.duration = duration;
			delay = parms.delay;
			if (parms.onComplete != null)
			{
				onComplete = () => parms.onComplete(new TweenEvent(parms.onCompleteParms));
			}
			foreach (KeyValuePair<string, object> p in parms.props)
			{
				Prop prop = MakeProp(p.Key, p.Value);
				if (prop != null) props.Add(prop);
				else Debug.LogWarning("HOTween: " + target.GetType().Name + " has no property or field \"" + p.Key + "\"");
			}
		}

		private Prop MakeProp(string name, object endValue)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			Type type = targetObject.GetType();
			PropertyInfo property = type.GetProperty(name, flags);
			FieldInfo field = property == null ? type.GetField(name, flags) : null;
			if (property != null) return new Prop { get = () => property.GetValue(targetObject), set = v => property.SetValue(targetObject, v), to = ToMemberType(endValue, property.PropertyType) };
			if (field != null) return new Prop { get = () => field.GetValue(targetObject), set = v => field.SetValue(targetObject, v), to = ToMemberType(endValue, field.FieldType) };
			if (name == "alpha")
			{
				Prop color = MakeProp("color", null);
				return color == null ? null : new Prop
				{
					get = () => ((Color)color.get()).a,
					set = a => { Color c = (Color)color.get(); color.set(new Color(c.r, c.g, c.b, (float)a)); },
					to = ToMemberType(endValue, typeof(float))
				};
			}
			return null;
		}

		private static object ToMemberType(object value, Type type)
		{
			return type == typeof(float) || type == typeof(int) || type == typeof(double) ? System.Convert.ChangeType(value, type) : value;
		}

		internal override void Begin()
		{
			foreach (Prop p in props) p.from = p.get();
		}

		internal override void Apply(float t)
		{
			foreach (Prop p in props)
			{
				p.set(t >= 1f ? p.to : LerpBoxed(p.from, p.to, t));
			}
		}

		private static object LerpBoxed(object a, object b, float t)
		{
			switch (a)
			{
				case float f: return Lerp(f, (float)b, t);
				case int i: return (int)Math.Round(Lerp(i, (int)b, t));
				case double d: return d + ((double)b - d) * t;
				case Vector2 v2: return Lerp(v2, (Vector2)b, t);
				case Vector3 v3: return Lerp(v3, (Vector3)b, t);
				case Color c: return Lerp(c, (Color)b, t);
				default: return t < 1f ? a : b;
			}
		}
	}
}
