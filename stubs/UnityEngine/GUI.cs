// Stand-in for the Unity engine's immediate-mode GUI (GUI, GUISkin, GUIStyle): nothing is drawn and no button
// is ever pressed; styles are kept.
using System.Collections.Generic;

namespace UnityEngine {
	public static class GUI {
		public static int depth { get; set; }
		public static GUISkin skin { get; } = new GUISkin();

		public static void Box(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
	}

	public class GUISkin : Object {
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		internal GUISkin() { }

		public GUIStyle GetStyle(string styleName) {
			GUIStyle s;
			if (!styles.TryGetValue(styleName, out s)) styles[styleName] = s = new GUIStyle();
			return s;
		}
	}

	public class GUIStyle {
		internal GUIStyle() { }

		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
	}
}
