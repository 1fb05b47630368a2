// Stand-in for the Unity engine's Rect struct: only the members the game uses.
namespace UnityEngine {
	public struct Rect {
		internal float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public void Set(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float xMin { get { return x; } }
		public float yMin { get { return y; } }
		public float yMax { get { return y + height; } }
	}
}
