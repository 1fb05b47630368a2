// Stand-in for the Unity engine's scene manager (UnityEngine.SceneManagement): no scene files; a scene name
// loads what the host registered for it (Host.RegisterScene), an unregistered name loads an empty scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
	// Single unloads the loaded scenes (not the DontDestroyOnLoad objects); Additive adds a scene.
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	internal sealed class SceneData {
		internal string name;
		internal bool loaded;

		internal SceneData(string name) { this.name = name; }
	}

	public struct Scene {
		internal SceneData m_data;

		public string name { get { return m_data == null ? null : m_data.name; } }

		public bool IsValid() { return m_data != null && m_data.loaded; }

		public GameObject[] GetRootGameObjects() {
			List<GameObject> list = new List<GameObject>();
			if (IsValid()) foreach (GameObject go in Engine.objects) if (go.m_scene == m_data && go.transform.m_parent == null) list.Add(go);
			return list.ToArray();
		}
	}

	public static class SceneManager {
		// The scene is built at the end of the frame; the operation is done then.
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) {
			AsyncOperation op = new AsyncOperation();
			Engine.pendingLoads.Add(new Engine.Load { name = sceneName, single = mode == LoadSceneMode.Single, op = op });
			return op;
		}

		// Removes the scene now; its objects are destroyed at the end of the frame.
		public static bool UnloadScene(string sceneName) {
			SceneData data = Engine.FindScene(sceneName);
			if (data == null) return false;
			Unload(data);
			return true;
		}

		internal static void Unload(SceneData data) {
			data.loaded = false;
			Engine.scenes.Remove(data);
			foreach (GameObject go in Engine.objects) if (go.m_scene == data && go.transform.m_parent == null) Object.Destroy(go);
			if (Engine.active == data) Engine.active = Engine.scenes.Count > 0 ? Engine.scenes[0] : null;
		}

		public static Scene GetSceneByName(string name) {
			return new Scene { m_data = Engine.FindScene(name) };
		}

		public static Scene GetActiveScene() {
			return new Scene { m_data = Engine.active };
		}

		// New GameObjects go into the active scene.
		public static bool SetActiveScene(Scene scene) {
			if (!scene.IsValid()) return false;
			Engine.active = scene.m_data;
			return true;
		}
	}
}
