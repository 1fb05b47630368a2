/*
 * Waits for the fade-in, then initializes the name input once and waits until that object is no
 * longer active and enabled.
 */
using UnityEngine;

public class SceneSettings : SceneBase
{
	public enum State
	{
		NONE,
		INPUT,
		INPUT_WAIT,
		SCENE_END,
	}

	public const int MENU_MOVE_TIME = 10;
	
	public InputName inputNameObj;
	
	State state;

	protected override void onCreate( )
	{
		this.state = State.NONE;

		Fade.FadeIn (); 
	}

	protected override void onUpdate( )
	{
		switch (state)
		{
			case State.NONE:
				if (Fade.IsInEnd() == false)
				{
					break;
				}
				
				state = State.INPUT;
				
				break;
				
			case State.INPUT:
				// Runs only on the single pass through this state.
				inputNameObj.Initialize();

				state = State.INPUT_WAIT;

				break;
				
			case State.INPUT_WAIT:
				if (inputNameObj.IsActiveAndEnabled() == false)
				{
					state = State.SCENE_END;
				}
				break;

		}
	}
}
