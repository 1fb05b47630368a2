using UnityEngine;

public class abmmsample_updown : MonoBehaviour {

	private float counter;
	private Vector3 pos;

	// Use this for initialization
	void Start () {
		counter = 0;
		pos = Vector3.zero;
	}
	
	// Update is called once per frame
	void Update () {
		// Spins at 300 degrees per second, wrapping at 360; height follows the angle, so y climbs
		// from 0 to 3.6 then snaps back.
		counter = (counter + Time.deltaTime * 300) % 360;
		this.gameObject.transform.rotation = Quaternion.Euler (new Vector3 (0.0f, 0.0f, counter));

		pos = this.gameObject.transform.position;
		pos.y = counter/100;
		this.gameObject.transform.position = pos;
	}
}
