// Stand-in for Transform and RectTransform: a parent/children tree with local position, rotation and scale composed into world values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal List<Transform> children = new List<Transform>();
		Vector3 lp, ls = Vector3.one;
		Quaternion lr = Quaternion.identity;

		internal Transform() { }

		internal override void OnCloned() { _parent = null; children = new List<Transform>(); }

		#region Position, rotation, scale
		public Vector3 localPosition { get => lp; set => lp = value; }
		public Quaternion localRotation { get => lr; set => lr = value; }
		public Vector3 localScale { get => ls; set => ls = value; }
		public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => _parent == null ? lp : _parent.TransformPoint(lp);
			set => lp = _parent == null ? value : _parent.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => _parent == null ? lr : _parent.rotation * lr;
			set => lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => _parent == null ? ls : Vector3.Scale(_parent.lossyScale, ls);
		public Vector3 forward => rotation * Vector3.forward;
		public Vector3 up => rotation * Vector3.up;
		public Vector3 right => rotation * Vector3.right;

		public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
		public Vector3 InverseTransformPoint(Vector3 p) => Div(Quaternion.Inverse(rotation) * (p - position), lossyScale);
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

		public void Rotate(Vector3 eulers) => lr = lr * Quaternion.Euler(eulers);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
		#endregion

		#region Hierarchy
		public Transform parent { get => _parent; set => SetParent(value); }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t._parent) if (t == p) return true; return false; }

		/// <summary>A descendant by name or "a/b" path, active or not.</summary>
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (var part in path.Split('/'))
			{
				t = t.children.Find(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) => Find(name);

		public void SetParent(Transform p) => SetParent(p, true);
		/// <summary>Moves under p (last child); keeps the world pose when worldPositionStays.</summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			if (p != null && p.IsChildOf(this)) { Debug.LogError("Cannot make a transform a child of itself or its descendant."); return; }
			Vector3 wp = position, ws = lossyScale;
			Quaternion wr = rotation;
			bool was = go.activeInHierarchy;
			_parent?.children.Remove(this);
			_parent = p;
			p?.children.Add(this);
			if (worldPositionStays)
			{
				position = wp;
				rotation = wr;
				ls = p == null ? ws : Div(ws, p.lossyScale);
			}
			if (go.inScene && was != go.activeInHierarchy) Engine.Activate(go, !was);
		}

		/// <summary>
		/// A root transform reports 0 here and ignores SetSiblingIndex, while Unity orders root
		/// objects within the scene.
		/// </summary>
		public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
		#endregion
	}

	/// <summary>Every GameObject's transform: anchoredPosition is the local x/y; sizes and pivots are stored.</summary>
	public class RectTransform : Transform
	{
		/// <summary>
		/// Here this is always the local x/y, and rect is always built from sizeDelta; in Unity
		/// both depend on the anchors and match these values only for particular anchor settings.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get => localPosition;
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}
}
