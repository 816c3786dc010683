// Stand-in for UnityEngine.UI and UnityEngine.EventSystems: UI components hold their values and raise their events; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public bool IsActive() => isActiveAndEnabled;
	}

	/// <summary>current is the last enabled EventSystem, else one made on first use.</summary>
	public class EventSystem : UIBehaviour
	{
		static EventSystem _current;
		public static EventSystem current
		{
			get
			{
				// Unity's EventSystem.current is null until some EventSystem is enabled; this stub
				// instead creates one on a new GameObject the first time it is read while none is
				// set.
				if (_current == null) _current = new GameObject("EventSystem").AddComponent<EventSystem>();
				return _current;
			}
			set => _current = value;
		}
		/// <summary>What IsPointerOverGameObject answers (stand-in setting, default false).</summary>
		public static bool PointerOverGameObject;
		internal static void Reset() { _current = null; PointerOverGameObject = false; }

		/// <summary>
		/// Unity raycasts the pointer against the UI here; this stub casts no ray and returns the
		/// static PointerOverGameObject for any pointer id.
		/// </summary>
		public bool IsPointerOverGameObject() => PointerOverGameObject;
		public bool IsPointerOverGameObject(int pointerId) => PointerOverGameObject;
		void OnEnable() => _current = this;
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public bool raycastTarget { get; set; } = true;
		Material mat;
		/// <summary>Its own default material until one is set.</summary>
		public virtual Material material { get => mat ?? (mat = new Material((Shader)null)); set => mat = value; }
		/// <summary>The last CrossFadeAlpha target (nothing fades).</summary>
		public float CrossFadeAlphaTarget { get; private set; } = 1f;
		/// <summary>
		/// Unity fades the graphic's alpha over the duration; this stub ignores duration and
		/// ignoreTimeScale, leaves color unchanged and only records the target alpha.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => CrossFadeAlphaTarget = alpha;
	}

	public abstract class MaskableGraphic : Graphic { }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
		public Sprite sprite { get; set; }
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
		float fill = 1f;
		public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
	}

	/// <summary>A test taps a button by invoking onClick.</summary>
	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	/// <summary>Setting isOn raises onValueChanged when it changes; switching on turns the group's others off.</summary>
	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		ToggleGroup _group;
		bool on;

		public ToggleGroup group
		{
			get => _group;
			set
			{
				_group?.toggles.Remove(this);
				_group = value;
				if (value == null) return;
				value.toggles.Add(this);
				if (on) value.NotifyToggleOn(this);
			}
		}
		public bool isOn
		{
			get => on;
			set
			{
				if (value == on) return;
				if (!value && _group != null && !_group.allowSwitchOff && !_group.toggles.Any(t => t != this && t.on)) return;
				on = value;
				if (on) _group?.NotifyToggleOn(this);
				onValueChanged.Invoke(on);
			}
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> toggles = new List<Toggle>();
		public bool allowSwitchOff { get; set; }
		internal void NotifyToggleOn(Toggle on)
		{
			bool keep = allowSwitchOff;
			allowSwitchOff = true;
			foreach (var t in toggles.ToArray()) if (t != on) t.isOn = false;
			allowSwitchOff = keep;
		}
	}

	/// <summary>value is clamped to [minValue, maxValue] (rounded when wholeNumbers); a change raises onValueChanged.</summary>
	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		float min, max = 1f, val;
		bool whole;

		public float minValue { get => min; set { min = value; this.value = val; } }
		public float maxValue { get => max; set { max = value; this.value = val; } }
		public bool wholeNumbers { get => whole; set { whole = value; this.value = val; } }
		public virtual float value
		{
			get => val;
			set
			{
				float v = Mathf.Clamp(value, min, max);
				if (whole) v = Mathf.Round(v);
				if (v == val) return;
				val = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public bool isFocused { get; private set; }
		string _text = "";

		/// <summary>A change raises onValueChanged.</summary>
		public string text
		{
			get => _text;
			set
			{
				string v = value ?? "";
				if (v == _text) return;
				_text = v;
				onValueChanged.Invoke(v);
			}
		}
		public void ActivateInputField() => isFocused = true;
		/// <summary>Ends editing: raises onEndEdit when it was focused.</summary>
		public void DeactivateInputField()
		{
			if (!isFocused) return;
			isFocused = false;
			onEndEdit.Invoke(_text);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; } = 1f;
	}

	public class LayoutElement : UIBehaviour
	{
		public bool ignoreLayout { get; set; }
		public float preferredWidth = -1, preferredHeight = -1;
	}
	public class CanvasScaler : UIBehaviour { public Vector2 referenceResolution { get; set; } = new Vector2(800, 600); }
	public class GraphicRaycaster : UIBehaviour { }
}
