using UnityEngine;

/// <summary>
/// A piece of a scene's UI: a GameObject whose child views and components are found by name.
/// </summary>
public class View {
	private GameObject gameObject;

	/// <summary>
	/// An empty view; Inflate gives it its object.
	/// </summary>
	public View() {
	}

	public View(GameObject gameObject) {
		this.gameObject = gameObject;
	}

	/// <summary>
	/// Instantiates the prefab at path (under Resources) as the view's object.
	/// </summary>
	public static void Inflate(string path, View view) {
		view.gameObject = Object.Instantiate(Resources.Load(path)) as GameObject;
	}

	/// <summary>
	/// The view of the first object named name under this one (at any depth), or null.
	/// </summary>
	public View FindView(string name) {
		Transform child = FindChild(gameObject.transform, name);
		return child == null ? null : new View(child.gameObject);
	}

	/// <summary>
	/// The T component of the first object named name under this one, or null.
	/// </summary>
	public T FindView<T>(string name) {
		Transform child = FindChild(gameObject.transform, name);
		return child == null ? default(T) : child.GetComponent<T>();
	}

	public void AddView(View view) {
		view.SetParent(gameObject.transform);
	}

	public void SetParent(Transform parent) {
		gameObject.transform.SetParent(parent, false);
	}

	public void Destroy() {
		Object.Destroy(gameObject);
	}

	// Depth first, in child order.
	private static Transform FindChild(Transform parent, string name) {
		foreach (Transform child in parent) {
			if (child.name == name) {
				return child;
			}
			Transform found = FindChild(child, name);
			if (found != null) {
				return found;
			}
		}
		return null;
	}
}
