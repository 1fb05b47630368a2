// Stand-in for the Unity engine's Resources: the project holds no art and no prefabs. A prefab path loads the
// template that the host registered (Host.RegisterPrefab), else null; art comes back as a blank placeholder.
using System;

namespace UnityEngine {
	public static class Resources {
		public static T Load<T>(string path) where T : Object {
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path) {
			return Load(path, typeof(Object));
		}

		// GameObject or untyped: the registered prefab (or null); an art type: one placeholder per path and type,
		// named after the file.
		public static Object Load(string path, Type systemTypeInstance) {
			Type type = systemTypeInstance;
			// Untyped, a path that no prefab holds is art of the kind the game keeps in its folder.
			if (type == typeof(Object) && Engine.Prefab(path) == null) {
				if (path.StartsWith("images/")) type = typeof(Texture2D);
				else if (path.StartsWith("Animation/")) type = typeof(RuntimeAnimatorController);
			}
			if (type == typeof(Object) || type == typeof(GameObject)) return Engine.Prefab(path);
			string key = type.FullName + ":" + path;
			Object art;
			if (!Engine.placeholders.TryGetValue(key, out art)) {
				art = (Object)Activator.CreateInstance(type, true);
				art.name = path.Substring(path.LastIndexOf('/') + 1);
				Engine.placeholders[key] = art;
			}
			return art;
		}

		// Art has no list of names, so a folder gives none of it (the callers load sprites only).
		public static T[] LoadAll<T>(string path) where T : Object {
			return new T[0];
		}

		public static AsyncOperation UnloadUnusedAssets() {
			return new AsyncOperation { m_done = true };
		}
	}
}
