using UnityEngine;

/// <summary>
/// Triangle hit test for the scroll buttons (scrollMenu.hitCheck), in world x and y.
/// </summary>
public class triangleDirect {
	public class TRIANGLE_t {
		public Vector2 point_a;
		public Vector2 point_b;
		public Vector2 point_c;
	}

	/// <summary>
	/// 1 when the point lies inside the triangle or on an edge, 0 outside: inside, it is on the same
	/// side of all three edges, whichever way round the corners go.
	/// </summary>
	public int PointInTriangle(Vector3 worldPoint, TRIANGLE_t triSet) {
		float ab = Side(triSet.point_a, triSet.point_b, worldPoint);
		float bc = Side(triSet.point_b, triSet.point_c, worldPoint);
		float ca = Side(triSet.point_c, triSet.point_a, worldPoint);
		if ((ab >= 0f && bc >= 0f && ca >= 0f) || (ab <= 0f && bc <= 0f && ca <= 0f)) {
			return 1;
		}
		return 0;
	}

	// Positive when p lies left of the line from a to b, negative right of it, 0 on it.
	private float Side(Vector2 a, Vector2 b, Vector3 p) {
		return (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
	}
}
