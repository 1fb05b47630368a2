// Stand-in for the Unity engine's Application, Time and Input (with KeyCode and RuntimePlatform): settings
// from the environment, a fixed time step, and input fed by the host or a test.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform { Android = 11 }

	public enum KeyCode { Escape = 27 }

	public static class Application {
		public static int targetFrameRate { get; set; } = -1;

		// The folder named by UNITY_PERSISTENT_DATA_PATH (default: under the temp folder), created on use.
		public static string persistentDataPath {
			get {
				string dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "unity-persistent-data");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		// Android: the game is an Android title (Google Play billing) and its only platform branch is the
		// Android back key (Escape) that asks to quit, which runs on Android only.
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static void OpenURL(string url) {
			Debug.Log("OpenURL: " + url);
			Host.LastOpenedURL = url;
		}

		public static void Quit() {
			Host.QuitRequested = true;
		}
	}

	public static class Time {
		internal static double m_time;

		// A fixed step of 1/30 s per frame.
		public static float deltaTime { get { return 1f / 30f; } }

		// Time at the start of this frame: advances by deltaTime each frame.
		internal static float time { get { return (float)m_time; } }
	}

	// Keys and mouse buttons set by the host or a test; the frame loop takes a snapshot at the start of each
	// frame, and the Up/Down edges compare it with the previous frame's.
	public static class Input {
		static HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_keysNow = new HashSet<KeyCode>(), s_keysBefore = new HashSet<KeyCode>();
		static bool[] s_buttons = new bool[3], s_buttonsNow = new bool[3], s_buttonsBefore = new bool[3];
		static Vector3 s_mouse = Vector3.zero;

		public static void SetKey(KeyCode key, bool down) {
			if (down) s_keys.Add(key); else s_keys.Remove(key);
		}

		public static void SetMouseButton(int button, bool down) { s_buttons[button] = down; }

		public static void SetMousePosition(Vector3 p) { s_mouse = p; }

		public static bool GetKey(KeyCode key) { return s_keysNow.Contains(key); }

		public static bool GetKeyUp(KeyCode key) { return s_keysBefore.Contains(key) && !s_keysNow.Contains(key); }

		public static bool GetMouseButton(int button) { return s_buttonsNow[button]; }

		public static bool GetMouseButtonDown(int button) { return s_buttonsNow[button] && !s_buttonsBefore[button]; }

		public static bool GetMouseButtonUp(int button) { return !s_buttonsNow[button] && s_buttonsBefore[button]; }

		public static Vector3 mousePosition { get { return s_mouse; } }

		internal static void NextFrame() {
			s_keysBefore = s_keysNow;
			s_keysNow = new HashSet<KeyCode>(s_keys);
			s_buttonsBefore = s_buttonsNow;
			s_buttonsNow = (bool[])s_buttons.Clone();
		}

		internal static void Reset() {
			s_keys.Clear(); s_keysNow.Clear(); s_keysBefore.Clear();
			s_buttons = new bool[3]; s_buttonsNow = new bool[3]; s_buttonsBefore = new bool[3];
			s_mouse = Vector3.zero;
		}
	}
}
