using UnityEngine;

public class TemotteIconContent : MonoBehaviour {
	public GameObject iconObj;
	
	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Has no body, so calling Release has no effect on iconObj.
	/// </summary>
	public void Release() {
	}

}
