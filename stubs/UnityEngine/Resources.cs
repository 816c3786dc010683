// Stand-in for Resources, TextAsset and AssetBundle: files in a resources folder; prefabs are built from a small JSON description.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes, string name) { data = bytes; this.name = name; }
		public string text => Encoding.UTF8.GetString(data);
		public byte[] bytes => (byte[])data.Clone();
		public override string ToString() => text;
	}

	/// <summary>
	/// Loads from env UNITY_RESOURCES_PATH, else "Resources" beside the program: "path.json", ".txt" or ".bytes"
	/// give a TextAsset, "path.prefab.json" a prefab GameObject (see PrefabJson). Missing: null. Cached per path.
	/// </summary>
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		static string Folder
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
				return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "Resources") : p;
			}
		}

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		/// <summary>The asset at path if it is (or, for a prefab, holds) the type; else null.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (!cache.TryGetValue(path, out var asset)) cache[path] = asset = Read(path);
			if (asset is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		static Object Read(string path)
		{
			string file = Path.Combine(Folder, path);
			if (File.Exists(file + ".prefab.json")) return PrefabJson.Build(File.ReadAllText(file + ".prefab.json"));
			foreach (var ext in new[] { ".json", ".txt", ".bytes" })
				if (File.Exists(file + ext)) return new TextAsset(File.ReadAllBytes(file + ext), Path.GetFileName(path));
			return null;
		}

		public static void UnloadUnusedAssets() { }
	}

	/// <summary>A bundle made from downloaded bytes holding one prefab in PrefabJson form.</summary>
	public class AssetBundle : Object
	{
		public Object mainAsset { get; private set; }

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			try { return new AssetBundle { mainAsset = PrefabJson.Build(Encoding.UTF8.GetString(binary)) }; }
			catch (Exception e) { Debug.LogError("Failed to read data for the AssetBundle: " + e.Message); return null; }
		}
		public Object LoadAsset(string name) => mainAsset != null && mainAsset.name == name ? mainAsset : null;
		public T LoadAsset<T>(string name) where T : Object => LoadAsset(name) as T;
		public Object[] LoadAllAssets() => mainAsset == null ? new Object[0] : new[] { mainAsset };
		/// <summary>With true the loaded assets are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects && mainAsset != null) Engine.DestroyNow(mainAsset, false);
			destroyed = true;
		}
	}

	/// <summary>
	/// Builds a prefab asset (not in the scene, no messages) from JSON:
	/// {"name": "Root", "active": true, "tag": "Untagged", "layer": 0,
	///  "components": [{"type": "Full.Type.Name", "fields": {"speed": 2.5, "label": "x", "on": true,
	///                  "target": {"ref": "child/path", "component": "TypeName"}}}],
	///  "children": [ the same shape ]}
	/// Types are found by full or short name in the loaded assemblies; fields or settable properties of any
	/// visibility take numbers, strings (also enum names), bools, [x, y, z] (a Vector3) and refs (path from the root,
	/// "" = the root; a GameObject, Transform or component field gets that object's matching part). An event (a
	/// Button's "onClick") takes the calls stored with it, as a prefab keeps them:
	/// [{"target": {"ref": "", "component": "TypeName"}, "method": "OnClick", "argument": true}] ("argument" only
	/// for a method that takes one).
	/// </summary>
	internal static class PrefabJson
	{
		internal static GameObject Build(string json)
		{
			using var doc = JsonDocument.Parse(json);
			var refs = new List<Action>();
			Engine.assetDepth++;
			try
			{
				var root = Make(doc.RootElement, null, refs, null);
				foreach (var r in refs) r();
				return root;
			}
			finally { Engine.assetDepth--; }
		}

		static GameObject Make(JsonElement e, Transform parent, List<Action> refs, GameObject root)
		{
			var g = new GameObject(Str(e, "name") ?? "GameObject");
			root = root ?? g;
			if (parent != null) g.transform.SetParent(parent, false);
			if (e.TryGetProperty("tag", out var tag)) g.tag = tag.GetString();
			if (e.TryGetProperty("layer", out var layer)) g.layer = layer.GetInt32();
			if (e.TryGetProperty("active", out var active)) g.active = active.GetBoolean();
			if (e.TryGetProperty("components", out var comps))
				foreach (var ce in comps.EnumerateArray())
				{
					Type t = FindType(Str(ce, "type"));
					if (t == null) { Debug.LogWarning("Prefab " + root.name + ": unknown component type " + Str(ce, "type")); continue; }
					var c = g.GetComponent(t) is Transform tr ? tr : g.AddComponent(t);
					if (ce.TryGetProperty("fields", out var fields))
						foreach (var f in fields.EnumerateObject()) SetMember(c, f.Name, f.Value, refs, root);
				}
			if (e.TryGetProperty("children", out var children))
				foreach (var ch in children.EnumerateArray()) Make(ch, g.transform, refs, root);
			return g;
		}

		static string Str(JsonElement e, string p) => e.TryGetProperty(p, out var v) ? v.GetString() : null;

		internal static Type FindType(string name) => name == null ? null : AppDomain.CurrentDomain.GetAssemblies()
			.Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
			?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null); } })
				.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));

		static void SetMember(Component c, string name, JsonElement v, List<Action> refs, GameObject root)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			FieldInfo f = null;
			PropertyInfo p = null;
			for (var t = c.GetType(); t != null && f == null && p == null; t = t.BaseType)
			{
				f = t.GetField(name, all | BindingFlags.DeclaredOnly);
				p = f == null ? t.GetProperty(name, all | BindingFlags.DeclaredOnly) : null;
			}
			if (f == null && p?.CanWrite != true) { Debug.LogWarning("Prefab " + root.name + ": " + c.GetType().Name + " has no field " + name); return; }
			Type type = f?.FieldType ?? p.PropertyType;
			Action<object> set = x => { if (f != null) f.SetValue(c, x); else p.SetValue(c, x); };
			if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("ref", out _))
				refs.Add(() => set(Ref(v, type, root)));
			else if (typeof(UnityEventBase).IsAssignableFrom(type))
				foreach (var call in v.EnumerateArray())
					refs.Add(() =>
					{
						var target = (Object)Ref(call.GetProperty("target"), typeof(Component), root);
						var method = target?.GetType().GetMethods(all).FirstOrDefault(m => m.Name == Str(call, "method") && m.GetParameters().Length == (call.TryGetProperty("argument", out _) ? 1 : 0));
						if (method == null) { Debug.LogWarning("Prefab " + root.name + ": no method " + Str(call, "method")); return; }
						object[] args = method.GetParameters().Select(a => Value(call.GetProperty("argument"), a.ParameterType)).ToArray();
						((UnityEventBase)(f != null ? f.GetValue(c) : p.GetValue(c))).AddPersistentCall(target, method, args);
					});
			else if (Value(v, type) is object value) set(value);
		}

		/// <summary>A plain value: a number, string (also an enum name), bool or [x, y, z] (a Vector3); else null (the field is left as it is).</summary>
		static object Value(JsonElement v, Type type)
		{
			if (v.ValueKind == JsonValueKind.String) return type.IsEnum ? Enum.Parse(type, v.GetString()) : v.GetString();
			if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) return v.GetBoolean();
			if (v.ValueKind == JsonValueKind.Number) return type.IsEnum ? Enum.ToObject(type, v.GetInt64()) : Convert.ChangeType(v.GetDouble(), type);
			if (v.ValueKind != JsonValueKind.Array) return null;
			float[] xyz = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
			return new Vector3(xyz[0], xyz[1], xyz[2]);
		}

		/// <summary>The object a ref names: {"ref": path from the root, "" = the root; "component": a type name where the type leaves it open}.</summary>
		static object Ref(JsonElement v, Type type, GameObject root)
		{
			string path = Str(v, "ref"), comp = Str(v, "component");
			var target = path == "" ? root.transform : root.transform.Find(path);
			if (target == null) { Debug.LogWarning("Prefab " + root.name + ": no object at " + path); return null; }
			return type == typeof(GameObject) ? target.gameObject
				: comp != null ? target.gameObject.components.FirstOrDefault(x => x.GetType().Name == comp || x.GetType().FullName == comp)
				: (object)target.gameObject.GetComponent(type);
		}
	}
}
