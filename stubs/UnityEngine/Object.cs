// Stand-in for UnityEngine.Object: plain C# objects; destroyed ones compare equal to null; Instantiate deep-copies a GameObject hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		string _name = "";

		public virtual string name { get => _name; set => _name = value; }
		/// <summary>
		/// This is the runtime identity hash, which two objects can share, where Unity's instance
		/// IDs are unique among loaded objects.
		/// </summary>
		public int GetInstanceID() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		#region Null semantics
		/// <summary>True when the reference is set and the object is not destroyed.</summary>
		internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b)
		{
			bool an = !Alive(a), bn = !Alive(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		#endregion

		#region Destroy and find
		/// <summary>Destroys at the end of the frame (OnDisable/OnDestroy then).</summary>
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (Alive(obj)) Engine.destroyQueue.Add((obj, Engine.now + t));
		}
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj, true);
		/// <summary>
		/// allowDestroyingAssets is ignored here, while Unity refuses to destroy an asset unless it
		/// is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj, true);
		/// <summary>
		/// Does nothing in this stub, where Unity keeps the target alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		/// <summary>Active scene objects (GameObjects or components) of the type.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
		#endregion

		#region Instantiate
		public static Object Instantiate(Object original) => Clone(original, null, default, null, true);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, position, rotation, null, true);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, position, rotation, parent, true);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, null, default, parent, false);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, null, default, parent, instantiateInWorldSpace);
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

		/// <summary>
		/// Copies the original's GameObject hierarchy with all components (field by field), points every
		/// reference into the source hierarchy at its copy, puts the copy in the scene and wakes it.
		/// </summary>
		static Object Clone(Object original, Vector3? position, Quaternion rotation, Transform parent, bool worldStays)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				var copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var made = new List<GameObject>();
			GameObject root = CloneTree(source, map, made);
			root.name = source.name + "(Clone)";
			foreach (Object o in map.Values) if (o is Component c && !(c is Transform)) Remap(c, map);
			if (parent != null) root.transform.SetParent(parent, worldStays);
			if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation; }
			foreach (var g in made)
			{
				g.inScene = true;
				Engine.objects.Add(g);
				foreach (var c in g.components) if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
			}
			if (root.activeInHierarchy) Engine.Activate(root, true);
			return map[original];
		}

		static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map, List<GameObject> made)
		{
			var g = new GameObject(s.name, false) { tag = s.tag, layer = s.layer };
			g.active = s.active;
			map[s] = g;
			made.Add(g);
			g.components.Clear();
			foreach (var c in s.components)
			{
				// MemberwiseClone copies every field, private and non-serialized ones included,
				// where Unity's Instantiate carries over only serialized fields.
				var k = (Component)c.MemberwiseClone();
				k.go = g;
				k.destroyed = false;
				k.OnCloned();
				g.components.Add(k);
				map[c] = k;
			}
			foreach (var child in s.transform.children)
			{
				var cg = CloneTree(child.gameObject, map, made);
				cg.transform._parent = g.transform;
				g.transform.children.Add(cg.transform);
			}
			return g;
		}

		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		/// <summary>The instance fields of a component class chain, below the engine's own base classes.</summary>
		static FieldInfo[] Fields(Type t)
		{
			if (fieldCache.TryGetValue(t, out var fs)) return fs;
			var list = new List<FieldInfo>();
			for (var k = t; k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
				list.AddRange(k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			return fieldCache[t] = list.ToArray();
		}

		static void Remap(Component c, Dictionary<Object, Object> map)
		{
			foreach (var f in Fields(c.GetType()))
			{
				object v = f.GetValue(c), n = MapValue(v, map);
				if (!ReferenceEquals(v, n)) f.SetValue(c, n);
			}
		}

		static object MapValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case UnityEventBase e: return e.Copy(map);
				case Array a:
					var arr = (Array)a.Clone();
					if (!a.GetType().GetElementType().IsValueType)
						for (int i = 0; i < arr.Length; i++) arr.SetValue(MapValue(arr.GetValue(i), map), i);
					return arr;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var list = (IList)Activator.CreateInstance(v.GetType());
					foreach (var x in l) list.Add(MapValue(x, map));
					return list;
				default: return v;
			}
		}
		#endregion
	}
}
