// Stand-in for the Unity engine's GameObject: a named node holding a Transform and components, with its
// active state, lookup by name, and component search.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal List<Component> m_components = new List<Component>();
		internal bool m_active = true;
		internal bool m_asset;				// built by a prefab's make(): no scene, no lifecycle
		internal SceneManagement.SceneData m_scene;	// meaningful on a root

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, new Type[0]) { }

		public GameObject(string name, params Type[] components) {
			this.name = name;
			m_asset = Engine.assetDepth > 0;
			Transform t = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			t.m_gameObject = this;
			m_components.Add(t);
			if (!m_asset) {
				m_scene = Engine.building != null ? Engine.building : Engine.active;
				Engine.objects.Add(this);
			}
			foreach (Type c in components) AddComponent(c);
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return (Transform)m_components[0]; } }

		public bool activeSelf { get { return m_active; } }

		public bool activeInHierarchy {
			get {
				for (Transform t = transform; t != null; t = t.m_parent) if (!t.gameObject.m_active) return false;
				return true;
			}
		}

		internal bool m_live { get { return !m_asset && !m_destroyed; } }

		public void SetActive(bool value) {
			if (m_active == value) return;
			m_active = value;
			Engine.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type) {
			if (type == typeof(Transform)) return transform;
			// UI components and Canvas live on a RectTransform, as their RequireComponent says in Unity.
			if (type == typeof(RectTransform) || type.Namespace == "UnityEngine.UI" || type.FullName == "UnityEngine.Canvas") {
				MakeRect();
				if (type == typeof(RectTransform)) return transform;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			Engine.Refresh(c);
			return c;
		}

		// Swaps the Transform for a RectTransform that keeps the place in the tree.
		void MakeRect() {
			Transform old = transform;
			if (old is RectTransform) return;
			RectTransform r = new RectTransform();
			r.m_gameObject = this;
			r.m_parent = old.m_parent;
			r.m_children = old.m_children;
			r.m_localPosition = old.m_localPosition;
			r.m_localRotation = old.m_localRotation;
			r.m_localScale = old.m_localScale;
			if (r.m_parent != null) r.m_parent.m_children[r.m_parent.m_children.IndexOf(old)] = r;
			foreach (Transform child in r.m_children) child.m_parent = r;
			m_components[0] = r;
			old.m_destroyed = true;
		}

		public T GetComponent<T>() {
			foreach (Component c in m_components) if (c is T) return (T)(object)c;
			return default(T);
		}

		// By the type's name.
		public Component GetComponent(string type) {
			foreach (Component c in m_components) if (c.GetType().Name == type) return c;
			return null;
		}

		internal T[] GetComponents<T>() {
			List<T> list = new List<T>();
			foreach (Component c in m_components) if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		// This object first, then the children depth first; inactive objects are skipped.
		public T GetComponentInChildren<T>() {
			if (!activeInHierarchy) return default(T);
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in transform.m_children) {
				found = child.gameObject.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() {
			List<T> list = new List<T>();
			Collect(list);
			return list.ToArray();
		}

		void Collect<T>(List<T> list) {
			if (!activeInHierarchy) return;
			list.AddRange(GetComponents<T>());
			foreach (Transform child in transform.m_children) child.gameObject.Collect(list);
		}

		// An active object by name.
		public static GameObject Find(string name) {
			foreach (GameObject go in Engine.LoadedObjects()) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}
}
