// Stand-in for the Unity engine's UnityEngine.Events: listener lists that Invoke calls in order.
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {
		internal readonly List<UnityAction> calls = new List<UnityAction>();

		internal UnityEventBase() { }

		public void RemoveAllListeners() { calls.Clear(); }
	}

	public class UnityEvent : UnityEventBase {
		internal UnityEvent() { }

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.RemoveAll(c => c == call); }

		// Calls every listener, those added before the call started.
		public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
	}
}
