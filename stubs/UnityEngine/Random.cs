// Stand-in for the Unity engine's Random: only the members the game uses.
namespace UnityEngine {
	public static class Random {
		static readonly System.Random rng = new System.Random();

		// Both ends included, as in Unity.
		public static float Range(float min, float max) { return min + (max - min) * (rng.Next(0x1000001) / (float)0x1000000); }

		// max excluded, as in Unity; min when the range is empty.
		public static int Range(int min, int max) { return min < max ? rng.Next(min, max) : min; }
	}
}
