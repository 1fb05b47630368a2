using UnityEngine;

public class abmmsample_autodestroy : MonoBehaviour {
	private float timecounter;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		timecounter += Time.deltaTime;
		// The object removes itself once more than ten seconds have passed since it started.
		if(timecounter > 10.0f)
		{
			Destroy( this.gameObject );
		}
	}
}
