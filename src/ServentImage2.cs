/*
 * Animates one character image across a Unity UI canvas with a small state machine. A caller picks
 * a move with SetChangeMove, which stores the state and, for entry states, puts the image at its
 * off-screen start point. On the next Update a command state sets up moveObject[0] and hands off
 * to a wait state. Each later frame the wait state copies the tween position onto the image until
 * IsMoveEnd reports the move is done. It then rests in UNIT or SCENE_END, both of which
 * IsChangeMoveEnd reports as finished; the INIT states skip the tween and snap the image into
 * place.
 */
using UnityEngine;
using UnityEngine.UI;
using SE;

/**
 * サーヴェントイメージ
 */
public class ServentImage2: MonoBehaviour
{
	/// <summary>
	/// Duration passed to MovePosition for side entries, the left-to-right and right-to-left
	/// crossings, the drops from above and the exit upward.
	/// </summary>
	private const int IMG_MOVE_TIME = 10;
	private const int IMG_WAIT_TIME = 6;
	/// <summary>
	/// Duration for the sideways exits and for the jump.
	/// </summary>
	private const int IMG_MOVE_TIME2 = 8;
	/// <summary>
	/// Duration for the swing exit, about four times the normal move, so that exit plays longer.
	/// </summary>
	private const int IMG_MOVE_TIME4 = 36;

	/// <summary>
	/// Instance copy of IMG_MOVE_TIME3 used by CENTER_IN, LEFT_IN and RIGHT_IN; it may refer to the
	/// const declared below because consts are resolved at compile time.
	/// </summary>
	private int ImgMoveTime3 = IMG_MOVE_TIME3;

	/// <summary>
	/// Used directly as the duration for the rises from below (the LBIN, RBIN and CBIN states).
	/// </summary>
	private const int IMG_MOVE_TIME3 = 10;
	/// <summary>
	/// Only element 0 is ever moved, flipped or tinted; it must carry a RectTransform and, for
	/// SetAlpha, an Image.
	/// </summary>
	public GameObject[]	myObj = new GameObject[2];

	/// <summary>
	/// The states fall into three groups: commands that Update consumes in a single frame, the wait
	/// states UNIT_IN_WAIT and UNIT_OUT_WAIT2 that step the tween, and resting states (NONE, UNIT,
	/// SCENE_END) in which Update does nothing.
	/// </summary>
	public enum	State
	{
		NONE,

		UNIT_LIN_CENTER,
		UNIT_LIN_RIGHT,
		UNIT_LIN_LEFT,

		UNIT_RIN_CENTER,
		UNIT_RIN_RIGHT,
		UNIT_RIN_LEFT,
		
		UNIT_LUIN_LEFT,
		UNIT_RUIN_RIGHT,
		UNIT_CUIN_CENTER,

		UNIT_LBIN_LEFT,
		UNIT_RBIN_RIGHT,
		UNIT_CBIN_CENTER,

		/// <summary>
		/// Shared wait for every entry, slot change and the jump; when the tween ends it applies
		/// newDirection and moves to UNIT.
		/// </summary>
		UNIT_IN_WAIT,
		UNIT_CENTER_IN,
		UNIT_LEFT_IN,
		UNIT_RIGHT_IN,

		UNIT_OUT_RIGHT,
		UNIT_OUT_LEFT,
		UNIT_OUT_UP,

		UNIT_LIN_ROUT,
		UNIT_RIN_LOUT,
		
		UNIT_JUMP,
		UNIT_SWING_OUT,
	
		/// <summary>
		/// Resting on screen after an entry finishes; new moves such as OUT_RIGHT or JUMP are
		/// started from here.
		/// </summary>
		UNIT,
		UNIT_OUT_WAIT,
		UNIT_OUT_WAIT2,

		/// <summary>
		/// The INIT states place the image at once with no tween, so they are done after one
		/// Update.
		/// </summary>
		UNIT_INIT_CENTER,
		UNIT_INIT_LEFT,
		UNIT_INIT_RIGHT,
		UNIT_INIT_OUT,

		/// <summary>
		/// Reached after an exit finishes or after UNIT_INIT_OUT; the image is then off screen.
		/// </summary>
		SCENE_END,
	}

	/// <summary>
	/// Off-screen start points; the right-side entries also read StartLPos.y, which is the same 50
	/// as StartRPos.y.
	/// </summary>
	Vector2	StartLPos = new Vector2(-800.0f,  50.0f);
	Vector2	StartRPos = new Vector2( 800.0f,  50.0f);
	Vector2	StartDPos = new Vector2( 800.0f, -500.0f);

	/// <summary>
	/// The three on-screen slots, 170 units left of, right of and at the centre, all at y 100.
	/// </summary>
	Vector2	DispLPos  = new Vector2(-170.0f, 100.0f);
	Vector2	DispRPos  = new Vector2( 170.0f, 100.0f);
	Vector2	DispCPos  = new Vector2(   0.0f, 100.0f);

	/// <summary>
	/// Only the y value is read, as the height added to the current y for a jump.
	/// </summary>
	Vector2	jumpPos  = new Vector2(     0.0f,  90.0f);

	/// <summary>
	/// Start point for drops from above and target for the upward exit; its x is never used.
	/// </summary>
	Vector2	DispUPos  = new Vector2(   0.0f, 800.0f);

	State	state;
	/// <summary>
	/// Slot the image faces or sits in: 0 left, 1 right, 2 centre. Only 1 gives the unflipped scale
	/// when a move ends.
	/// </summary>
	int		direction;
	/// <summary>
	/// Direction to apply once the current tween finishes; UNIT_IN_WAIT copies it into direction.
	/// </summary>
	int		newDirection;

	/// <summary>
	/// Tween helpers built in Start; only index 0 is driven by this class.
	/// </summary>
	SE.Utility.MovePosition[]	moveObject = new SE.Utility.MovePosition[2];
	int		moveWait;

	/// <summary>
	/// When false, every flip to x scale -1 becomes scale 1, so the image never mirrors.
	/// </summary>
	bool	directionEnable = true;

	// Use this for initialization
	void Start ()
	{
		// Start runs before the first Update, so a state set through SetChangeMove before then is
		// reset to NONE; moveObject is also null until this loop runs.
		state = State.NONE;
		for(int i=0; i<2; i++)
		{
			moveObject[i] = new SE.Utility.MovePosition();
		}
	}
	
	/**
	 * 移動設定
	 */
	public void	SetChangeMove(State state)
	{
		// Stores the state first; states with no case below (exits, jump, INIT, the *_IN states)
		// only wait for Update and do not move the image here.
		this.state = state;

		Vector2	pos = new Vector2();

		// Moves the image to the start point so Update, which reads the current y, begins the
		// tween from there; the newDirection written here is overwritten when Update handles the
		// state.
		RectTransform	rect = myObj[0].GetComponent<RectTransform>();
		switch(this.state)
		{
			case State.UNIT_LIN_CENTER:
				pos.x = StartLPos.x;
				pos.y = StartLPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 0;
				break;
			case State.UNIT_LIN_RIGHT:
				pos.x = StartLPos.x;
				pos.y = StartLPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 1;
				break;
			case State.UNIT_LIN_LEFT:
				pos.x = StartLPos.x;
				pos.y = StartLPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y); 
				newDirection = 1;
				break;

			case State.UNIT_RIN_CENTER:
				pos.x = StartRPos.x;
				pos.y = StartLPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 0;
				break;
			case State.UNIT_RIN_RIGHT:
				pos.x = StartRPos.x;
				pos.y = StartLPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 1;
				break;
			case State.UNIT_RIN_LEFT:
				pos.x = StartRPos.x;
				pos.y = StartLPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 1;
				break;

			case State.UNIT_LUIN_LEFT:
				pos.x = DispLPos.x;
				pos.y = DispUPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 0;
				break;
			case State.UNIT_RUIN_RIGHT:
				pos.x = DispRPos.x;
				pos.y = DispUPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 1;
				break;
			case State.UNIT_CUIN_CENTER:
				pos.x = DispCPos.x;
				pos.y = DispUPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 1;
				break;

			case State.UNIT_LBIN_LEFT:
				pos.x = DispLPos.x;
				pos.y = StartDPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 0;
				break;
			case State.UNIT_RBIN_RIGHT:
				pos.x = DispRPos.x;
				pos.y = StartDPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 1;
				break;
			case State.UNIT_CBIN_CENTER:
				pos.x = DispCPos.x;
				pos.y = StartDPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 1;
				break;
	
			case State.UNIT_LIN_ROUT:
				pos.x = StartLPos.x;
				pos.y = StartLPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 1;
				break;
	
			case State.UNIT_RIN_LOUT:
				pos.x = StartRPos.x;
				pos.y = StartLPos.y;
				rect.anchoredPosition = new Vector2(pos.x, pos.y);
				newDirection = 0;
				break;
		}
	}

	public void SetAlpha(int per)
	{
		Image	image = myObj[0].GetComponent<Image>();
		// Scales the RGB channels and leaves alpha at 1, e.g. per 50 gives colour (0.5, 0.5, 0.5,
		// 1), a darker image; 100 restores full colour.
		image.color = new Color( per / 100.0f, per / 100.0f, per / 100.0f, 1.0f );
	}

	public void SetOffset(Vector2 ofs)
	{
	}
	
	/// <summary>
	/// Updated only when a move starts or ends, so during a slot change it still reports the old
	/// slot.
	/// </summary>
	public int	GetDirection()
	{
		return direction;
	}

	public void SetDirectionEnable(bool enable)
	{
		directionEnable = enable;
	}

	public bool IsChangeMoveEnd()
	{

		// NONE counts as finished, so this is also true before any move and after an INIT_LEFT,
		// INIT_RIGHT or INIT_CENTER snap.
		if(state == State.SCENE_END || state == State.UNIT || state == State.NONE){
			return true;
		}
		return false;
	}
	
	void Update()
	{
		Vector2	now = new Vector2();
		Vector2	dest = new Vector2();

		// Command states run for one frame and then switch to a wait state, so SetMoveValue runs
		// once per requested move.
		switch(state)
		{
			case State.UNIT_LIN_LEFT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartLPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispLPos.x;
					dest.y = now.y;
					// Example for UNIT_LIN_LEFT after SetChangeMove: start (-800, 50), target
					// (-170, 50), linear over IMG_MOVE_TIME 10; y is kept, so only x changes.
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME);
					state = State.UNIT_IN_WAIT;
					rect = myObj[0].GetComponent<RectTransform>();
					// Entering from the left mirrors the image when flipping is enabled; the
					// right-side entries below always use scale 1.
					if(directionEnable) {
						rect.localScale = new Vector2(-1.0f, 1.0f);
					} else {
						rect.localScale = new Vector2(1.0f, 1.0f);
					}
					direction = 0;
					newDirection = 0;
				}
				break;

			case State.UNIT_LIN_CENTER:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartLPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispCPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME);
					state = State.UNIT_IN_WAIT;
					rect = myObj[0].GetComponent<RectTransform>();
					if(directionEnable) {
						rect.localScale = new Vector2(-1.0f, 1.0f);
					} else {
						rect.localScale = new Vector2(1.0f, 1.0f);
					}
					direction = 0;
					newDirection = 2;
				}
				break;

			case State.UNIT_LIN_RIGHT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartLPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispRPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME);
					state = State.UNIT_IN_WAIT;
					rect = myObj[0].GetComponent<RectTransform>();
					if(directionEnable) {
						rect.localScale = new Vector2(-1.0f, 1.0f);
					} else {
						rect.localScale = new Vector2(1.0f, 1.0f);
					}
					direction = 0;
					newDirection = 1;
				}
				break;

			case State.UNIT_RIN_LEFT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartRPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispLPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME);
					state = State.UNIT_IN_WAIT;
					rect = myObj[0].GetComponent<RectTransform>();
					// Entering from the right sets direction 1 at once, whatever the final slot;
					// UNIT_IN_WAIT fixes the scale from newDirection when the slide ends.
					rect.localScale = new Vector2(1.0f, 1.0f);
					direction = 1;
					newDirection = 0;
				}
				break;

			case State.UNIT_RIN_CENTER:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartRPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispCPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME);
					state = State.UNIT_IN_WAIT;
					rect = myObj[0].GetComponent<RectTransform>();
					rect.localScale = new Vector2(1.0f, 1.0f);
					direction = 1;
					newDirection = 2;
				}
				break;

			case State.UNIT_RIN_RIGHT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartRPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispRPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME);
					state = State.UNIT_IN_WAIT;
					rect = myObj[0].GetComponent<RectTransform>();
					rect.localScale = new Vector2(1.0f, 1.0f);
					direction = 1;
					newDirection = 1;
				}
				break;

			case State.UNIT_LIN_ROUT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartLPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					// Crossing from the left edge (-800) to the right edge (800) still ends in
					// UNIT_IN_WAIT and UNIT, so the image rests off screen rather than reaching
					// SCENE_END.
					dest.x = StartRPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME);
					state = State.UNIT_IN_WAIT;
					rect = myObj[0].GetComponent<RectTransform>();
					if(directionEnable) {
						rect.localScale = new Vector2(-1.0f, 1.0f);
					} else {
						rect.localScale = new Vector2(1.0f, 1.0f);
					}
					direction = 0;
					newDirection = 0;
				}
				break;

			case State.UNIT_RIN_LOUT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartRPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = StartLPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME);
					state = State.UNIT_IN_WAIT;
					rect = myObj[0].GetComponent<RectTransform>();
					rect.localScale = new Vector2(1.0f, 1.0f);
					direction = 1;
					newDirection = 1;
				}
				break;

			case State.UNIT_LUIN_LEFT:
				// Moves along Y only toward DispLPos, starting from the y 800 set in
				// SetChangeMove; the tween is given the object itself rather than an explicit
				// start point.
				moveObject[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					SE.Utility.MovePosition.MoveDirection.MoveY,
					myObj[0],
					DispLPos,
					IMG_MOVE_TIME);
				state = State.UNIT_IN_WAIT;
				direction = 0;
				newDirection = 0;
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					if(directionEnable) {
						rect.localScale = new Vector2(-1.0f, 1.0f);
					} else {
						rect.localScale = new Vector2(1.0f, 1.0f);
					}
				}
				break;

			// Unlike the left case, this and the centre drop leave localScale as it is until the
			// wait ends and sets it from newDirection.
			case State.UNIT_RUIN_RIGHT:
				moveObject[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					SE.Utility.MovePosition.MoveDirection.MoveY,
					myObj[0],
					DispRPos,
					IMG_MOVE_TIME);
				state = State.UNIT_IN_WAIT;
				direction = 1;
				newDirection = 1;
				break;

			case State.UNIT_CUIN_CENTER:
				moveObject[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					SE.Utility.MovePosition.MoveDirection.MoveY,
					myObj[0],
					DispCPos,
					IMG_MOVE_TIME);
				state = State.UNIT_IN_WAIT;
				direction = 2;
				newDirection = 2;
				break;

			case State.UNIT_LBIN_LEFT:
				// Rise from y -500 toward the slot; this uses the MoveRetarded mode on both axes,
				// unlike the linear drops.
				moveObject[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveRetarded,
					SE.Utility.MovePosition.MoveDirection.MoveXY,
					myObj[0],
					DispLPos,
					IMG_MOVE_TIME3);
				state = State.UNIT_IN_WAIT;
				direction = 0;
				newDirection = 0;
				break;

			case State.UNIT_RBIN_RIGHT:
				moveObject[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveRetarded,
					SE.Utility.MovePosition.MoveDirection.MoveXY,
					myObj[0],
					DispRPos,
					IMG_MOVE_TIME3);
				state = State.UNIT_IN_WAIT;
				direction = 1;
				newDirection = 1;
				break;

			case State.UNIT_CBIN_CENTER:
				moveObject[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveRetarded,
					SE.Utility.MovePosition.MoveDirection.MoveXY,
					myObj[0],
					DispCPos,
					IMG_MOVE_TIME3);
				state = State.UNIT_IN_WAIT;
				direction = 2;
				newDirection = 2;
				break;

			case State.UNIT_CENTER_IN:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					// Slot change from wherever the image is now; direction and scale stay as they
					// are until UNIT_IN_WAIT applies newDirection.
					now.x = rect.anchoredPosition.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispCPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, ImgMoveTime3);
					state = State.UNIT_IN_WAIT;
					newDirection = 2;
				}
				break;

			case State.UNIT_LEFT_IN:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = rect.anchoredPosition.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispLPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, ImgMoveTime3);
					state = State.UNIT_IN_WAIT;
					newDirection = 0;
				}
				break;

			case State.UNIT_RIGHT_IN:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = rect.anchoredPosition.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					dest.x = DispRPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, ImgMoveTime3);
					state = State.UNIT_IN_WAIT;
					newDirection = 1;
				}
				break;

			case State.UNIT_IN_WAIT:
				// The frame that sees the end only sets the flip and state; the last position
				// written is whatever CalcMoveValue returned on the frame before.
				if(moveObject[0].IsMoveEnd()) {
					if(newDirection == 1) {
						RectTransform rect = myObj[0].GetComponent<RectTransform>();
						rect.localScale = new Vector2(1.0f, 1.0f);
					} else {
						RectTransform rect = myObj[0].GetComponent<RectTransform>();
						if(directionEnable) {
							rect.localScale = new Vector2(-1.0f, 1.0f);
						} else {
							rect.localScale = new Vector2(1.0f, 1.0f);
						}
					}
					direction = newDirection;
					state = State.UNIT;
				} else {
					// Runs for index 0 only; each frame writes the position returned by
					// CalcMoveValue straight to the anchor.
					for(int i=0; i<1; i++) {
						now = moveObject[i].CalcMoveValue();
						RectTransform rect = myObj[i].GetComponent<RectTransform>();
						rect.anchoredPosition = new Vector2(now.x, now.y);
					}
				}
				break;

			case State.UNIT_OUT_RIGHT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = rect.anchoredPosition.x;
					now.y = rect.anchoredPosition.y;
					dest.x = StartRPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME2);
					// Exits go to UNIT_OUT_WAIT2, which leads to SCENE_END instead of UNIT; the
					// newDirection set here is never applied because that wait state does not read
					// it.
					state = State.UNIT_OUT_WAIT2;
					newDirection = 1;
				}
				break;

			case State.UNIT_OUT_LEFT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = rect.anchoredPosition.x;
					now.y = rect.anchoredPosition.y;
					dest.x = StartLPos.x;
					dest.y = now.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, now, dest, IMG_MOVE_TIME2);
					state = State.UNIT_OUT_WAIT2;
					newDirection = 0;
				}
				break;

			// Moves along Y toward y 800 from the current position, keeping the current x.
			case State.UNIT_OUT_UP:
				moveObject[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					SE.Utility.MovePosition.MoveDirection.MoveY,
					myObj[0],
					DispUPos,
					IMG_MOVE_TIME);
				state = State.UNIT_OUT_WAIT2;
				break;

			case State.UNIT_OUT_WAIT2:
				// Same stepping as UNIT_IN_WAIT but without a flip, ending the scene when the
				// tween ends.
				if(moveObject[0].IsMoveEnd()) {
					state = State.SCENE_END;
				} else {
					for(int i=0; i<1; i++) {
						now = moveObject[i].CalcMoveValue();
						RectTransform rect = myObj[i].GetComponent<RectTransform>();
						rect.anchoredPosition = new Vector2(now.x, now.y);
					}
				}
				break;

			case State.UNIT_JUMP:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = rect.anchoredPosition.x;
					now.y = rect.anchoredPosition.y;
					dest.x = now.x;
					// Target is 90 above the current y, e.g. 100 gives 190, using the MoveJump
					// mode; newDirection keeps the current facing so the wait leaves it unchanged.
					dest.y = now.y + jumpPos.y;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveJump, now, dest, IMG_MOVE_TIME2);
					newDirection = direction;
					state = State.UNIT_IN_WAIT;
				}
				break;

			case State.UNIT_SWING_OUT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = rect.anchoredPosition.x;
					now.y = rect.anchoredPosition.y;
					dest.x = now.x;
					// Target y -900 lies below StartDPos.y (-500), using the MoveSwing mode for
					// IMG_MOVE_TIME4 (36).
					dest.y = -900.0f;
					moveObject[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveSwing, now, dest, IMG_MOVE_TIME4);
					newDirection = direction;
					state = State.UNIT_OUT_WAIT2;
				}
				break;

			case State.UNIT_INIT_LEFT:
				{
					// Snaps x to the left slot, keeps the current y and returns to NONE; unlike
					// the right and centre cases it does not reset the tint.
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = DispLPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					state = State.NONE;
					direction = 0;
					if(directionEnable) {
						rect.localScale = new Vector2(-1.0f, 1.0f);
					} else {
						rect.localScale = new Vector2(1.0f, 1.0f);
					}
				}
				break;

			case State.UNIT_INIT_RIGHT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = DispRPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					state = State.NONE;
					direction = 1;
					rect.localScale = new Vector2(1.0f, 1.0f);
					SetAlpha(100);
				}
				break;

			case State.UNIT_INIT_CENTER:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = DispCPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					state = State.NONE;
					direction = 2;
					if(directionEnable) {
						rect.localScale = new Vector2(-1.0f, 1.0f);
					} else {
						rect.localScale = new Vector2(1.0f, 1.0f);
					}
					SetAlpha(100);
				}
				break;

			// Snaps to the left start x (-800) and goes straight to SCENE_END with direction 2,
			// with no tween.
			case State.UNIT_INIT_OUT:
				{
					RectTransform rect = myObj[0].GetComponent<RectTransform>();
					now.x = StartLPos.x;
					now.y = rect.anchoredPosition.y;
					rect.anchoredPosition = new Vector2(now.x, now.y); 
					state = State.SCENE_END;
					direction = 2;

					if(directionEnable) {
						rect.localScale = new Vector2(-1.0f, 1.0f);
					} else {
						rect.localScale = new Vector2(1.0f, 1.0f);
					}
					SetAlpha(100);
				}
				break;
		}
	}

}
