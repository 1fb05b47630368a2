// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour: components on a GameObject; the
// MonoBehaviour messages (Awake, OnEnable, Start, Update...) are called by the frame loop in Host.cs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject m_gameObject;

		internal Component() { }

		public GameObject gameObject { get { return m_gameObject; } }

		public Transform transform { get { return m_gameObject.transform; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }

		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }

		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component {
		internal bool m_enabled = true;

		internal Behaviour() { }

		public bool enabled {
			get { return m_enabled; }
			set {
				if (m_enabled == value) return;
				m_enabled = value;
				Engine.Refresh(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		// Lifecycle state (not copied by Instantiate).
		internal bool m_awoken, m_on, m_started;
		internal List<Coroutine> m_coroutines = new List<Coroutine>();

		protected MonoBehaviour() { }

		// Runs the first step now; later steps run in the frame loop after Update.
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (!gameObject.activeInHierarchy) {
				Debug.Log("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			m_coroutines.Add(c);
			Engine.Step(c);
			return c;
		}

		internal void StopCoroutines() {
			foreach (Coroutine c in m_coroutines) c.m_done = true;
			m_coroutines.Clear();
		}
	}
}
