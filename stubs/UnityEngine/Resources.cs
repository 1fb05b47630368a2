// Stand-in for the Unity engine's Resources: the project holds no art and no prefabs. A prefab path loads the
// template that the host registered (Host.RegisterPrefab), else null; art comes back as a blank placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path) {
			return Load(path, typeof(Object));
		}

		// GameObject or untyped: the registered prefab (or null); a component type: that component of the
		// prefab; an art type: one placeholder per path and type, named after the file.
		public static Object Load(string path, Type systemTypeInstance) {
			Type type = systemTypeInstance;
			// Untyped, a path that no prefab holds is art of the kind the game keeps in its folder.
			if (type == typeof(Object) && Engine.Prefab(path) == null) {
				if (path.StartsWith("images/")) type = typeof(Texture2D);
				else if (path.StartsWith("Animation/")) type = typeof(RuntimeAnimatorController);
			}
			if (IsPrefabType(type)) {
				GameObject prefab = Engine.Prefab(path);
				if (prefab == null || type == typeof(Object) || type == typeof(GameObject)) return prefab;
				foreach (Component c in prefab.m_components) if (type.IsInstanceOfType(c)) return c;
				return null;
			}
			string key = type.FullName + ":" + path;
			Object art;
			if (!Engine.placeholders.TryGetValue(key, out art)) {
				art = (Object)Activator.CreateInstance(type, true);
				art.name = path.Substring(path.LastIndexOf('/') + 1);
				Engine.placeholders[key] = art;
			}
			return art;
		}

		// The registered prefabs in the folder (art has no list of names, so none of it).
		public static T[] LoadAll<T>(string path) where T : Object {
			List<T> list = new List<T>();
			if (!IsPrefabType(typeof(T))) return list.ToArray();
			string dir = path.TrimEnd('/') + "/";
			foreach (string p in Engine.PrefabPaths()) {
				if (!p.StartsWith(dir) || p.IndexOf('/', dir.Length) >= 0) continue;
				T t = Load(p, typeof(T)) as T;
				if (t != null) list.Add(t);
			}
			return list.ToArray();
		}

		static bool IsPrefabType(Type type) {
			return type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
		}

		public static AsyncOperation UnloadUnusedAssets() {
			return new AsyncOperation { m_done = true };
		}
	}
}
