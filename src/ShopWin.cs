using UnityEngine;

/// <summary>
/// The item shop window. SceneMain holds back the battle button while it is open and busy.
/// </summary>
public class ShopWin : MonoBehaviour {
	public enum State {
		NONE,
	}
	private State state = State.NONE;

	public State GetState() {
		return state;
	}

	public bool IsActiveAndEnabled() {
		return enabled && gameObject.activeInHierarchy;
	}
}
