// Stand-in for the Unity engine's Renderer, SpriteRenderer, ParticleSystem(Renderer), Camera, RectTransformUtility,
// Canvas and the 2D colliders: plain holders, nothing is drawn. A particle system has no particles; it plays for a placeholder
// second of game time after its start delay, then stops.
namespace UnityEngine {
	public class Renderer : Component {
		Material[] mats = new Material[0];

		internal Renderer() { }

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		// Reading the material of a renderer that has none gives it a blank one.
		public Material material {
			get { if (mats.Length == 0) mats = new Material[] { new Material() }; return mats[0]; }
		}

		public Material[] materials { get { return mats; } }
	}

	public class SpriteRenderer : Renderer {
		internal SpriteRenderer() { }

		public Sprite sprite { get; set; }
	}

	public class ParticleSystemRenderer : Renderer { internal ParticleSystemRenderer() { } }

	public class ParticleSystem : Component {
		const float Duration = 1f;
		float m_elapsed;	// seconds since Play, the start delay included
		float m_stamp = -1f;	// Time.time when m_elapsed was last brought up to date; -1 while not running

		internal ParticleSystem() { }

		public float startDelay { get; set; }
		public Color startColor { get; set; } = Color.white;

		void Advance() {
			if (m_stamp < 0f) return;
			m_elapsed += Time.time - m_stamp;
			m_stamp = Time.time;
			if (m_elapsed >= startDelay + Duration) { m_stamp = -1f; m_elapsed = 0f; }
		}

		public bool isPlaying { get { Advance(); return m_stamp >= 0f; } }

		// Playback position, the start delay not counted.
		public float time { get { Advance(); return m_elapsed > startDelay ? m_elapsed - startDelay : 0f; } }

		// Resumes after Pause, starts over after Stop or the end.
		public void Play() { Advance(); if (m_stamp < 0f) m_stamp = Time.time; }
		public void Pause() { Advance(); m_stamp = -1f; }
		public void Stop() { m_stamp = -1f; m_elapsed = 0f; }
	}

	public class Camera : Behaviour {
		internal Camera() { }

		public Color backgroundColor { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		// The first camera found among the active objects of the loaded scenes, or null.
		public static Camera main { get { return FindObjectOfType(typeof(Camera)) as Camera; } }

		// Orthographic, one world unit per screen pixel: the centre of the camera's viewport maps to the camera's
		// position, and z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position) {
			Rect r = rect;
			Vector3 c = transform.position;
			return new Vector3(c.x + position.x - (r.x + r.width / 2f) * Screen.width,
				c.y + position.y - (r.y + r.height / 2f) * Screen.height, c.z + position.z);
		}
	}

	public static class RectTransformUtility {
		// The screen point (through the camera, or as is with none) in the rect's local space, on the rect's plane.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
			localPoint = rect.InverseTransformPoint(cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint);
			return true;
		}
	}

	public class Canvas : Behaviour {
		internal Canvas() { }

		public int sortingOrder { get; }
	}

	public class Collider2D : Behaviour { internal Collider2D() { } }

	public class CircleCollider2D : Collider2D { internal CircleCollider2D() { } }
}
