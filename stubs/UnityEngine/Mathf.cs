// Stand-in for the Unity engine's Mathf: float math, only the members the game uses.
using System;

namespace UnityEngine {
	public struct Mathf {
		public const float Deg2Rad = (float)(Math.PI / 180.0);

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
	}
}
