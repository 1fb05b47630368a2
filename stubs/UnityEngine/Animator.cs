// Stand-in for the Unity engine's Animator, AnimatorStateInfo and DirectorPlayer: no clips, so each state plays
// for a placeholder second of game time (scaled by speed); parameters are kept for real.
using System.Collections.Generic;

namespace UnityEngine.Experimental.Director {
	public class DirectorPlayer : Behaviour {
		internal double m_stateTime;	// seconds into the current state
		float m_stamp = -1f;		// Time.time when m_stateTime was last brought up to date
		internal float m_playSpeed = 1f;

		internal DirectorPlayer() { }

		internal void Advance() {
			if (m_stamp >= 0f) m_stateTime += (Time.time - m_stamp) * m_playSpeed;
			m_stamp = Time.time;
		}

		public void SetTime(double time) { Advance(); m_stateTime = time; }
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
		string m_state;
		readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();	// integer parameters

		internal Animator() { }

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public float speed {
			get { return m_playSpeed; }
			set { Advance(); m_playSpeed = value; }
		}

		public int GetInteger(string name) { int v; m_ints.TryGetValue(name, out v); return v; }

		public void SetInteger(string name, int value) { m_ints[name] = value; }

		// A state other than the current one starts from its beginning; the current one plays on.
		public void Play(string stateName) {
			Advance();
			if (stateName != m_state) { m_state = stateName; m_stateTime = 0; }
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
			Advance();
			string path = m_state == null ? "" : m_state.Contains(".") ? m_state : "Base Layer." + m_state;
			return new AnimatorStateInfo(m_state == null ? 0 : StringToHash(path), (float)(m_stateTime / StateLength));
		}

		// FNV-1a over the UTF-16 code units: the same name always gives the same hash.
		public static int StringToHash(string name) {
			uint h = 2166136261;
			foreach (char c in name) { h ^= c; h *= 16777619; }
			return (int)h;
		}
	}
}
