/*
 * Makes a star image pulse endlessly once setStart is called. A MovePosition value runs linearly
 * from 0.5 to 1.0 and back over MOVE_TIME frames each way, and its x component is used as the
 * Image's alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.Utility;

public class GachaStar : MonoBehaviour {

	const int MOVE_TIME = 12;

	public enum State
	{
		NONE,
		OPEN_START,
		OPEN,
		CLOSE_START,
		CLOSE,
		END,
	}

	State state;
	MovePosition unitMoveObject = new MovePosition();

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {

		switch(state)
		{
			case State.NONE:
				break;
			case State.OPEN_START:
				unitMoveObject.SetMoveValue(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					new Vector2(0.5f, 0.5f),
					new Vector2(1.0f, 1.0f),
					MOVE_TIME);
				state = State.OPEN;
				break;

			// OPEN and CLOSE alternate with no end; END is never set here.
			case State.OPEN:
				if(unitMoveObject.IsMoveEnd())
				{
					state = State.CLOSE_START;
				}
				else
				{
					unitMoveObject.CalcMoveValue();
					GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, unitMoveObject.pos.x);
				}
				break;

			case State.CLOSE_START:
				unitMoveObject.SetMoveValue(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					new Vector2(1.0f, 1.0f),
					new Vector2(0.5f, 0.5f),
					MOVE_TIME);
				state = State.CLOSE;
				break;

			case State.CLOSE:
				if(unitMoveObject.IsMoveEnd())
				{
					state = State.OPEN;
				}
				else
				{
					unitMoveObject.CalcMoveValue();
					GetComponent<Image>().color = new Color(1.0f, 1.0f, 1.0f, unitMoveObject.pos.x);
				}
				break;
		}
	}

	/// <summary>
	/// Starts, or restarts, the cycle from the fade-in.
	/// </summary>
	public void setStart()
	{
		state = State.OPEN_START;
	}
}
