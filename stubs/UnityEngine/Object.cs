// Stand-in for the Unity engine's base object (UnityEngine.Object), Debug and SerializeField: names, the
// "destroyed is null" comparisons, Instantiate/Destroy/FindObjectOfType/DontDestroyOnLoad.
using System;

namespace UnityEngine {
	public class Object {
		string m_name = "";
		internal bool m_destroyed;

		internal Object() { }

		// A component's name is its GameObject's name, as in Unity.
		public string name {
			get { Component c = this as Component; return c != null ? c.gameObject.name : m_name; }
			set { Component c = this as Component; if (c != null) c.gameObject.name = value; else m_name = value; }
		}

		public override string ToString() {
			return m_destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		// A destroyed object compares equal to null.
		public static bool operator ==(Object x, Object y) {
			bool xn = (object)x == null || x.m_destroyed, yn = (object)y == null || y.m_destroyed;
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static T Instantiate<T>(T original) where T : Object {
			return (T)Engine.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Engine.Clone(original, true, position, rotation);
		}

		public static Object Instantiate(Object original) {
			return Engine.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		// Destroyed at the end of the frame.
		public static void Destroy(Object obj) {
			if (obj != null && !Engine.pendingDestroy.Contains(obj)) Engine.pendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj) {
			if (obj != null) Engine.DestroyNow(obj);
		}

		// The first component of the type on an active GameObject in a loaded scene.
		public static Object FindObjectOfType(Type type) {
			foreach (GameObject go in Engine.LoadedObjects()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components) if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		// Moves the object's root into the scene that unloading never touches.
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject;
			if (go != null) go.transform.root.gameObject.m_scene = Engine.ddol;
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.Out.WriteLine(message == null ? "Null" : message.ToString());
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute { }
}
