// Stand-in for the Unity engine's AudioSource: nothing sounds here; it holds the clip, volume and loop that
// SoundManager sets, and plays from Play until Stop.
namespace UnityEngine {
	public class AudioSource : Behaviour {
		internal AudioSource() { }

		public AudioClip clip { get; set; }

		public float volume { get; set; } = 1f;

		public bool loop { get; set; }

		public bool isPlaying { get; private set; }

		// Without a clip nothing plays, as in Unity.
		public void Play() {
			isPlaying = clip != null;
		}

		public void Stop() {
			isPlaying = false;
		}
	}
}
