// Stand-in for rendering, cameras, particles and audio: nothing is drawn or heard; components hold their values; the camera maps screen and world with plain formulas.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Nothing is drawn or heard: renderers, materials, particles, audio sources and cameras keep
	/// the values they are given, and play times are measured with Engine.now.
	/// </summary>
	public class Renderer : Component
	{
		Material[] mats;
		public bool enabled { get; set; } = true;
		/// <summary>
		/// Always true, whereas Unity reports whether any camera renders the object.
		/// </summary>
		public bool isVisible => true;
		public Material[] sharedMaterials { get => mats ?? (mats = new[] { new Material((Shader)null) }); set => mats = value; }
		public Material[] materials { get => sharedMaterials; set => mats = value; }
		public Material sharedMaterial { get => sharedMaterials[0]; set => sharedMaterials[0] = value; }
		/// <summary>
		/// Returns the shared material itself, while Unity's material and materials give this
		/// renderer its own copy on first access.
		/// </summary>
		public Material material { get => sharedMaterial; set => sharedMaterial = value; }
		public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
		internal override void OnCloned() { if (mats != null) mats = (Material[])mats.Clone(); }
	}
	public class MeshRenderer : Renderer { }
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader, even for a name no shader has, where Unity returns null.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
	}

	/// <summary>Colours, floats, textures and offsets kept by property name ("_MainTex", "_Color").</summary>
	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }
		T Get<T>(string key, T fallback) => props.TryGetValue(key, out var v) ? (T)v : fallback;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public Color GetColor(string name) => Get(name, Color.white);
		public void SetColor(string name, Color value) => props[name] = value;
		public float GetFloat(string name) => Get(name, 0f);
		public void SetFloat(string name, float value) => props[name] = value;
		public Texture GetTexture(string name) => Get<Texture>(name, null);
		public void SetTexture(string name, Texture value) => props[name] = value;
		public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);
		public void SetTextureOffset(string name, Vector2 value) => props[name + "_ST.offset"] = value;
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	/// <summary>ReadPixels records the rect and leaves the texture blank.</summary>
	public class Texture2D : Texture
	{
		public TextureFormat format { get; }
		/// <summary>The rect given to the last ReadPixels (stand-in record).</summary>
		public Rect LastReadRect { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
		}
		public void ReadPixels(Rect source, int destX, int destY) => LastReadRect = source;
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public int depth { get; set; }
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
	}

	/// <summary>Plays for duration seconds of game time (for ever when loop); then IsAlive is false.</summary>
	public class ParticleSystem : Component
	{
		bool playing;
		double startedAt;
		public float duration { get; set; } = 5f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying => playing && (loop || Engine.now - startedAt < duration);
		public void Play() => Play(true);
		public void Play(bool withChildren) { playing = true; startedAt = Engine.now; }
		public void Stop() => Stop(true);
		public void Stop(bool withChildren) => playing = false;
		public bool IsAlive() => IsAlive(true);
		public bool IsAlive(bool withChildren) => isPlaying;
	}

	/// <summary>Legacy animation component: records the clip asked to play.</summary>
	public class Animation : Behaviour
	{
		public string playing;
		public bool isPlaying => playing != null;
		public bool Play() => Play("");
		public bool Play(string animation) { playing = animation; return true; }
		public bool IsPlaying(string name) => playing == name;
		public void Stop() => playing = null;
	}

	public class Light : Behaviour
	{
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
	}

	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
		public RenderMode renderMode { get; set; }
	}

	public class CanvasGroup : Component
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
	}

	/// <summary>Screen to world: (screen - screen centre) / 100 from the camera's position, z = camera z + given z; and back.</summary>
	public class Camera : Behaviour
	{
		const float PixelsPerUnit = 100f;
		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (var g in Engine.objects.ToArray())
					if (!g.destroyed && g.tag == "MainCamera" && g.activeInHierarchy && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
				return null;
			}
		}
		public float nearClipPlane { get; set; } = 0.3f;
		public bool orthographic { get; set; }

		/// <summary>
		/// Ignores the camera's rotation, field of view and orthographic size, all of which Unity's
		/// projection uses.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) / PixelsPerUnit, c.y + (p.y - Screen.height / 2f) / PixelsPerUnit, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) * PixelsPerUnit + Screen.width / 2f, (w.y - c.y) * PixelsPerUnit + Screen.height / 2f, w.z - c.z);
		}
		public Vector3 WorldToViewportPoint(Vector3 w)
		{
			Vector3 s = WorldToScreenPoint(w);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}
		/// <summary>From the screen point on the near plane, straight ahead (+z).</summary>
		public Ray ScreenPointToRay(Vector3 p) => new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), Vector3.forward);
	}

	/// <summary>A sound asset; length is settable here (there is no audio data).</summary>
	public class AudioClip : Object
	{
		public float length { get; set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	/// <summary>Records what it is asked; a clip plays for its length (for ever when loop).</summary>
	public class AudioSource : Behaviour
	{
		bool playing;
		double startedAt;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		/// <summary>The last clip given to PlayOneShot (stand-in record).</summary>
		public AudioClip LastOneShot { get; private set; }
		public bool isPlaying => playing && clip != null && (loop || Engine.now - startedAt < clip.length);
		public void Play() { playing = true; startedAt = Engine.now; }
		public void PlayOneShot(AudioClip clip) => LastOneShot = clip;
		/// <summary>
		/// volumeScale is ignored, while Unity scales the clip's volume by it.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale) => LastOneShot = clip;
		public void Stop() => playing = false;
	}

	public class AudioListener : Behaviour { }
}
