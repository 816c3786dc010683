// Stand-in for GameObject, Component and Behaviour: a plain object tree; scene objects are listed in Engine and get their messages from it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		/// <summary>False for assets (prefabs from Resources or bundles): not findable, no messages.</summary>
		internal bool inScene;
		internal bool active = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Engine.assetDepth == 0) { }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool scene)
		{
			this.name = name;
			// Every object here gets a RectTransform as its first component and as its transform.
			// Unity gives an ordinary object a plain Transform and only UI objects a
			// RectTransform.
			components.Add(new RectTransform { go = this });
			inScene = scene;
			if (scene) Engine.objects.Add(this);
		}

		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Transform transform => (Transform)components[0];
		public GameObject gameObject => this;
		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);
		public bool CompareTag(string t) => tag == t;

		/// <summary>Activating wakes (Awake if never done, OnEnable); deactivating calls OnDisable and stops coroutines.</summary>
		public void SetActive(bool value)
		{
			if (value == active) return;
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy) Engine.Activate(this, !was);
		}

		#region Components
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (t != null && GetComponent(t) == null) AddComponent(t);
			var c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (inScene && c is MonoBehaviour mb)
			{
				Engine.behaviours.Add(mb);
				if (activeInHierarchy) Engine.Wake(mb);
			}
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c));
		public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
		public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
		public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c)).ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public Component GetComponentInChildren(Type type) => GetComponentsInChildren(type, false).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		/// <summary>Depth first, this object first; inactive objects only when asked.</summary>
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var found = new List<Component>();
			Collect(this, type, includeInactive, found);
			return found.ToArray();
		}
		static void Collect(GameObject g, Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !g.activeInHierarchy) return;
			found.AddRange(g.GetComponents(type));
			foreach (var child in g.transform.children.ToArray()) Collect(child.gameObject, type, includeInactive, found);
		}

		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
		public Component GetComponentInParent(Type type)
		{
			for (var t = transform; t != null; t = t._parent)
				if (t.gameObject.activeInHierarchy && t.gameObject.GetComponent(type) is Component c) return c;
			return null;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			for (var t = transform; t != null; t = t._parent)
				if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
			return found.ToArray();
		}
		#endregion

		#region Find
		/// <summary>An active scene object by name, or by path "a/b" ("/a/b" from a root).</summary>
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (var g in Engine.objects.ToArray())
			{
				if (g.destroyed || g.name != parts[0] || !g.activeInHierarchy || (name.StartsWith("/") && g.transform._parent != null)) continue;
				if (parts.Length == 1) return g;
				var t = g.transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
		/// <summary>
		/// Any string works as a tag here, and a tag that was never defined just finds nothing.
		/// Unity instead throws for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
		#endregion

		#region Messages
		/// <summary>Calls the named method (any visibility) on every MonoBehaviour of this object.</summary>
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
				received |= Engine.Send(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			// The options argument is ignored in this stub, so nothing is logged when no behaviour
			// receives the message. Under RequireReceiver, Unity logs an error in that case.
			foreach (var mb in GetComponentsInChildren<MonoBehaviour>(true)) Engine.Send(mb, methodName, value);
		}
		#endregion
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public string tag { get => go.tag; set => go.tag = value; }
		public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
		public bool CompareTag(string t) => go.tag == t;
		/// <summary>Called on a fresh copy made by Instantiate, to reset engine state and copy owned collections.</summary>
		internal virtual void OnCloned() { }

		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public Component GetComponent(string type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public Component[] GetComponents(Type type) => go.GetComponents(type);
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.BroadcastMessage(methodName, value, options);
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		/// <summary>Toggling a woken MonoBehaviour on an active object calls OnEnable/OnDisable.</summary>
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && mb.awoken && !destroyed && go != null && go.inScene && go.activeInHierarchy)
					Engine.Send(mb, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;
	}
}
