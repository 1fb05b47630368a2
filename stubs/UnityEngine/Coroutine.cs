// Stand-in for the Unity engine's coroutine types (Coroutine and what a coroutine can wait on); the frame
// loop in Host.cs steps them.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class Coroutine {
		internal MonoBehaviour m_owner;
		internal Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal object m_wait;			// what the current step yielded
		internal double m_until;		// end time of a WaitForSeconds
		internal int m_frame;			// frame of the last step
		internal bool m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_stack.Push(routine); }
	}

	public sealed class WaitForSeconds {
		internal float m_seconds;

		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	// Done when the engine finishes the work (a scene load, unloading assets).
	public class AsyncOperation {
		internal bool m_done;

		internal AsyncOperation() { }

		public bool isDone { get { return m_done; } }
	}

	// A coroutine waits while keepWaiting is true.
	public abstract class CustomYieldInstruction {
		public abstract bool keepWaiting { get; }
	}
}
