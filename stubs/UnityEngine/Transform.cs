// Stand-in for the Unity engine's Transform and RectTransform: the object tree (parent, ordered children,
// Find by path) and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component {
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		internal Vector3 m_localPosition = Vector3.zero;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = Vector3.one;

		internal Transform() { }

		public Transform parent { get { return m_parent; } }

		internal Transform root {
			get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; }
		}

		public int childCount { get { return m_children.Count; } }

		// By index, so that children moved or added while looping don't break the loop (as in Unity).
		public IEnumerator GetEnumerator() {
			for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
		}

		internal Transform Child(string name) {
			foreach (Transform t in m_children) if (t.gameObject.name == name) return t;
			return null;
		}

		// A child by name or a path "a/b" below this one; inactive objects are found too.
		public Transform Find(string name) {
			Transform t = this;
			foreach (string part in name.Split('/')) {
				if (part.Length == 0) continue;
				t = t.Child(part);
				if (t == null) return null;
			}
			return t;
		}

		public void SetParent(Transform parent) { SetParent(parent, true); }

		public void SetParent(Transform parent, bool worldPositionStays) {
			if (parent == m_parent) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			GameObject go = gameObject;
			SceneManagement.SceneData scene = go.m_scene;
			if (m_parent != null) {
				scene = root.gameObject.m_scene;
				m_parent.m_children.Remove(this);
			}
			m_parent = parent;
			if (parent != null) {
				parent.m_children.Add(this);
			} else {
				// A new root goes last among the roots, in the scene it was in.
				go.m_scene = scene;
				if (Engine.objects.Remove(go)) Engine.objects.Add(go);
			}
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = parent != null ? parent.lossyScale : Vector3.one;
				m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.RefreshTree(go);
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		// Siblings are the parent's children, or the roots of the same scene.
		List<Transform> Siblings() {
			if (m_parent != null) return m_parent.m_children;
			List<Transform> list = new List<Transform>();
			SceneManagement.SceneData scene = gameObject.m_scene;
			foreach (GameObject go in Engine.objects) if (go.transform.m_parent == null && go.m_scene == scene) list.Add(go.transform);
			return list;
		}

		public int GetSiblingIndex() { return Siblings().IndexOf(this); }

		public void SetSiblingIndex(int index) {
			List<Transform> sib = Siblings();
			sib.Remove(this);
			sib.Insert(index < 0 ? 0 : index > sib.Count ? sib.Count : index, this);
			if (m_parent != null) return;
			// Roots keep their order in the engine's object list: the same slots, in the new order.
			List<int> slots = new List<int>();
			foreach (Transform t in sib) slots.Add(Engine.objects.IndexOf(t.gameObject));
			slots.Sort();
			for (int i = 0; i < sib.Count; i++) Engine.objects[slots[i]] = sib[i].gameObject;
		}

		public void SetAsLastSibling() { SetSiblingIndex(Siblings().Count - 1); }

		public Vector3 localPosition {
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Vector3 localScale {
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		internal Vector3 lossyScale {
			get {
				Vector3 s = m_localScale;
				for (Transform p = m_parent; p != null; p = p.m_parent) s = new Vector3(s.x * p.m_localScale.x, s.y * p.m_localScale.y, s.z * p.m_localScale.z);
				return s;
			}
		}

		// World position: the parent's world position plus the local position scaled and rotated by the parent.
		public Vector3 position {
			get {
				if (m_parent == null) return m_localPosition;
				Vector3 s = m_parent.lossyScale, l = m_localPosition;
				return m_parent.position + Quaternion.Rotate(m_parent.rotation, new Vector3(l.x * s.x, l.y * s.y, l.z * s.z));
			}
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		// A world point in this transform's local space: the position maths above, undone.
		internal Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 s = lossyScale, l = Quaternion.Rotate(Inverse(rotation), point - position);
			return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
		}

		public Quaternion rotation {
			get { return m_parent == null ? m_localRotation : Quaternion.Mul(m_parent.rotation, m_localRotation); }
			set { m_localRotation = m_parent == null ? value : Quaternion.Mul(Inverse(m_parent.rotation), value); }
		}

		static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		// Turns about the object's own axes.
		public void Rotate(Vector3 eulerAngles) {
			m_localRotation = Quaternion.Mul(m_localRotation, Quaternion.Euler(eulerAngles));
		}
	}

	public class RectTransform : Transform {
		internal Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f);
		internal Vector2 m_sizeDelta = new Vector2(100f, 100f);

		internal RectTransform() { }

		// The offset from the anchors; with no layout pass it is the local position's x and y.
		public Vector2 anchoredPosition {
			get { return new Vector2(m_localPosition.x, m_localPosition.y); }
			set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
		}

		public Vector2 anchorMin { get { return m_anchorMin; } set { m_anchorMin = value; } }

		public Vector2 anchorMax { get { return m_anchorMax; } set { m_anchorMax = value; } }

		public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }

		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
	}
}
