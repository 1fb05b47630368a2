/*
 * Shows a message box with an OK button through Unity's immediate-mode GUI, and removes its
 * GameObject when OK is pressed. OnGUI draws the box with msg each frame. Update destroys the
 * object once SetDestroyTimer has been called and more than one second has passed.
 */
using UnityEngine;

using SE.Utility;

public class msgbox : MonoBehaviour {

	public string msg;

    private float  time_counter;
    private bool   destroy_request;

	// Use this for initialization
	void Start () {
        time_counter = 0.0f;
        destroy_request = false;
	}
	
	// Update is called once per frame
	void Update () {
        // destroy_request is set only by SetDestroyTimer, which also restarts the counter;
        // otherwise the counter just keeps counting from Start.
        if( destroy_request == true && time_counter > 1.0f ){
            Destroy( gameObject );
        }

        time_counter += Time.deltaTime;
	}

    private void SetDestroyTimer(){
        destroy_request = true;
        time_counter = 0.0f;
    }

    private void OnGUI(){
        // The negative depth draws this box above GUI drawn with a higher depth.
        GUI.depth = -100;

        int w,h;
        int x,y;
        GUIStyle textBoxStyle;
        GUIStyle buttonStyle;

		// GetStyle returns the skin's shared style, so these font and wrap settings also affect
		// other GUI using the same skin.
		textBoxStyle = GUI.skin.GetStyle("box");
        textBoxStyle.fontSize = Screen.width / 25;
        textBoxStyle.wordWrap = true;
		
		buttonStyle = GUI.skin.GetStyle("button");
		buttonStyle.fontSize = Screen.width/25;

        // The names w and h hold the position and x and y the size: on an 800x600 screen the box
        // is at (100,150), size 600x300, and the button is at (266,375), size 266x50.
        w = Screen.width/8;
        h = Screen.height/4;
        x = Screen.width * 6/8;
        y = Screen.height/2;
        GUI.Box(new Rect( w, h, x, y ), msg );

        if (GUI.Button(new Rect( Screen.width/3, h + y*3/4, Screen.width/3, y/6), "OK")) {
            Destroy( gameObject );
        }
    }
}
