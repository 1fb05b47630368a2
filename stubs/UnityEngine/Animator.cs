// Stand-in for the Unity engine's Animator, AnimatorStateInfo and DirectorPlayer: no clips, so each state plays
// for a placeholder second of game time (scaled by speed); parameters are kept for real.
using System.Collections.Generic;

namespace UnityEngine.Experimental.Director {
	public class DirectorPlayer : Behaviour {
		internal double stateTime;  // seconds into the current state
		float stamp = -1f;          // Time.time when stateTime was last brought up to date
		internal float playSpeed = 1f;

		internal DirectorPlayer() { }

		internal void Advance() {
			if (stamp >= 0f) stateTime += (Time.time - stamp) * playSpeed;
			stamp = Time.time;
		}

		public void SetTime(double time) { Advance(); stateTime = time; }
	}
}

namespace UnityEngine {
	public struct AnimatorStateInfo {
		internal AnimatorStateInfo(int hash, float t) { fullPathHash = hash; normalizedTime = t; }

		public int fullPathHash { get; }
		public float normalizedTime { get; }
	}

	public class Animator : Experimental.Director.DirectorPlayer {
		const float StateLength = 1f;
		string state;
		readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();	// integer parameters

		internal Animator() { }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public float speed {
			get { return playSpeed; }
			set { Advance(); playSpeed = value; }
		}

		public int GetInteger(string name) { int v; m_ints.TryGetValue(name, out v); return v; }

		public void SetInteger(string name, int value) { m_ints[name] = value; }

		// A state other than the current one starts from its beginning; the current one plays on.
		public void Play(string stateName) {
			Advance();
			if (stateName != state) { state = stateName; stateTime = 0; }
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			Advance();
			string path = state == null ? "" : state.Contains(".") ? state : "Base Layer." + state;
			return new AnimatorStateInfo(state == null ? 0 : StringToHash(path), (float)(stateTime / StateLength));
		}

		// FNV-1a over the UTF-16 code units: the same name always gives the same hash.
		public static int StringToHash(string name) {
			uint h = 2166136261;
			foreach (char c in name) { h ^= c; h *= 16777619; }
			return (int)h;
		}
	}
}
