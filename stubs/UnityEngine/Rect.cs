// Stand-in for the Unity engine's Rect struct: only the members the game uses.
namespace UnityEngine {
	public struct Rect {
		internal float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public void Set(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		// Moving an edge keeps the opposite edge where it is, as in Unity.
		public float xMin { get { return x; } set { width += x - value; x = value; } }
		public float yMin { get { return y; } set { height += y - value; y = value; } }
		public float yMax { get { return y + height; } set { height = value - y; } }
	}
}
