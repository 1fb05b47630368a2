/*
 * Plays one of three timed on-screen banners: a start message, a wave number or final-wave banner,
 * and a boss warning. makeEffectMsg picks the kind once through Initialize, which enables only the
 * matching child of subObj, sets its starting pose and sets the first State. Update then calls
 * that kind's step method once per frame, and each method walks its own run of State values. All
 * three runs share unitMoveObject: a SetMoveValue call arms a move, then the matching Calc call
 * steps it each frame until IsMoveEnd. Callers poll IsActiveAndEnabled, which turns false once the
 * run reaches END.
 */
using UnityEngine;
using UnityEngine.UI;

using DataBase;

using SE.NetClient;
using SE.Utility;

public class EffectMsg : MonoBehaviour
{
	private const int SUB_OBJ_START = 0;
	private const int SUB_OBJ_WAVE = 1;
	private const int SUB_OBJ_BOSS = 2;
	private const int SUB_OBJ_MAX = 3;

	/// <summary>
	/// Passed as the duration of every move here; the wave banner also reuses it as its on-screen
	/// hold, counted down once per Update.
	/// </summary>
	public const int MOVE_TIME = 10;

	public enum MsgState {
		MSG_START = 0,
		MSG_WAVE,
		MSG_BOSS,
	}
	public enum State {
		NONE = 0,
		START_START,
		START_MOVE,
		START_WAIT,
		START_WAIT2,
		START_FLASH,
		START_FLASH_WAIT,
		WAVE_START,
		WAVE_WAIT,
		WAVE_WAIT2,
		WAVE_OUT,
		WAVE_OUT_WAIT,
		BOSS_START,
		BOSS_MOVE,
		BOSS_WAIT,
		BOSS_WAIT2,
		BOSS_FINAL,
		BOSS_FINAL_WAIT,
		
		END,
	}
	/// <summary>
	/// Only the cases for the active msgState are handled, and END matches no case, so Update does
	/// nothing more once a run finishes.
	/// </summary>
	private State state;
	private MsgState msgState;
	
	public GameObject[]		subObj;
	
	public GameObject[]		startObj;
	private const int START_OBJ_START = 0;
	
	public GameObject[]		waveObj;
	private const int WAVE_OBJ_WAVE1  = 1;
	private const int WAVE_OBJ_WAVE2  = 2;
	private const int WAVE_OBJ_WAVE3  = 3;
	private const int WAVE_OBJ_WAVE4  = 4;
	private const int WAVE_OBJ_WAVE5  = 5;
	private const int WAVE_OBJ_FINAL  = 6;
	
	public GameObject[]		bossObj;
	private const int BOSS_OBJ_BOSS   = 0;
	private const int BOSS_OBJ_WARNING0 = 1;
	private const int BOSS_OBJ_WARNING1 = 2;
	private const int BOSS_OBJ_XUP    = 3;
	private const int BOSS_OBJ_XDOWN  = 4;
	
	private int waitTime;
	private	int wavePos;
	
	private int count;
	private Vector2 bossXUp;
	private Vector2 bossXDown;
	
	/// <summary>
	/// One move is in flight at a time, because each run arms a new move only after IsMoveEnd
	/// reports the previous one done.
	/// </summary>
	private MovePosition unitMoveObject = new MovePosition();

//	=========================================================================
//	MonoBehaviour method
//	=========================================================================
	public static EffectMsg makeEffectMsg(Transform t_parent, MsgState msg_state, int param)
	{
		// The prefab root must carry an EffectMsg; Initialize runs before Unity's first Update on
		// the instance, so state is already set when stepping begins.
		GameObject prefab_resource = Resources.Load("Prefab/EffectMsg") as GameObject;
		GameObject instance_ins = (GameObject)Instantiate(prefab_resource);
		EffectMsg sys_use = instance_ins.GetComponent<EffectMsg> ();
		// Passing false keeps the prefab's local position and scale under the new parent instead
		// of preserving its world placement.
		instance_ins.transform.SetParent (t_parent, false);
		sys_use.Initialize( msg_state, param );

		return sys_use;
	}

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
		// msgState is fixed by Initialize, so the same branch runs on every frame of this banner's
		// life.
		if (msgState == MsgState.MSG_START) {
			msgStart();
		}else if (msgState == MsgState.MSG_WAVE) {
			msgWave();
		}else if (msgState == MsgState.MSG_BOSS) {
			msgBoss();
		}
	}

	private void msgStart() {
		switch (state) {
		case State.START_START:
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero( MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_START], new Vector2( 1, 0 ), new Vector2( 1, 1 ), MOVE_TIME);
			state = State.START_WAIT;
			break;
		// IsMoveEnd is tested before stepping, so the frame after START_START already advances the
		// move, and the hold starts on the first frame it reports done.
		case State.START_WAIT:
			if(unitMoveObject.IsMoveEnd()) {
				// Decremented before the test in START_WAIT2, so the hold lasts 31 frames (30 down
				// to -1).
				waitTime = 30;
				state = State.START_WAIT2;
			}else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.START_WAIT2:
			waitTime--;
			if (waitTime < 0) {
				waitTime = 33;
				state = State.START_FLASH;
			}
			break;
		case State.START_FLASH:
			waitTime--;
			if (waitTime < 0) {
				state = State.END;
			}
			// Flashes in 6-frame cycles: remainders 0 to 2 hide the banner and 3 to 5 show it, so
			// 32, 31, 30 hide and 29, 28, 27 show. On the last frame waitTime is -1, whose C#
			// remainder is -1, so the banner ends hidden and stays so once state is END.
			int wait = waitTime % 6;
			if (wait < 3) {
				subObj[SUB_OBJ_START].SetActive( false );
			} else {
				subObj[SUB_OBJ_START].SetActive( true );
			}
			break;
		}
	}

	private void msgWave() {
		switch (state) {
		case State.WAVE_START:
			// Slides only along x, from the start x set by msgWaveInit (520 or 640) to 0.
			unitMoveObject.SetMoveValueForGameObjectNowPosition( MovePosition.MoveState.MoveRetarded, MovePosition.MoveDirection.MoveX, subObj[SUB_OBJ_WAVE], new Vector2( 0, 0 ), MOVE_TIME);
			state = State.WAVE_WAIT;
			break;
		case State.WAVE_WAIT:
			if(unitMoveObject.IsMoveEnd()) {
				// Holds for MOVE_TIME + 1 frames, since 10 counts down to -1 before WAVE_OUT.
				waitTime = EffectMsg.MOVE_TIME;
				state = State.WAVE_WAIT2;
			}else{
				unitMoveObject.CalcMoveValueGameObject();
			}
			break;
		case State.WAVE_WAIT2:
			waitTime--;
			if (waitTime < 0) {
				state = State.WAVE_OUT;
			}
			break;
		case State.WAVE_OUT:
			// Leaves by the same distance on the other side, e.g. 520 to -520.
			unitMoveObject.SetMoveValueForGameObjectNowPosition( MovePosition.MoveState.MoveAccel, MovePosition.MoveDirection.MoveX, subObj[SUB_OBJ_WAVE], new Vector2( -wavePos, 0 ), MOVE_TIME);
			state = State.WAVE_OUT_WAIT;
			break;
		case State.WAVE_OUT_WAIT:
			if(unitMoveObject.IsMoveEnd()) {
				state = State.END;
			}else{
				unitMoveObject.CalcMoveValueGameObject();
			}
			break;
		}
	}

	private void msgBoss() {
		switch (state) {
		case State.BOSS_START:
			// Opens the boss banner vertically from the y scale 0 set in msgBossInit to 1, with x
			// scale kept at 1.
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero( MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_BOSS], new Vector2( 1, 0 ), new Vector2( 1, 1 ), EffectMsg.MOVE_TIME);
			state = State.BOSS_WAIT;
			break;
		case State.BOSS_WAIT:
			if (unitMoveObject.IsMoveEnd()) {
				// The warning sound plays once, when the open finishes; 113 + 6 gives 119, and
				// because the test follows the decrement the warning phase lasts 120 frames.
				SoundManager.Instance.playSE (SoundDefine.SE_BOSS_WARNING);
				waitTime = 113 + 6;
				// Starts at -1 so the first BOSS_WAIT2 frame sees count 0 and both stripes start
				// at their saved positions.
				count = -1;
				state = State.BOSS_WAIT2;
			}else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.BOSS_WAIT2:
			waitTime--;
			count++;
			// The stripe offset grows by 4 per frame and wraps at 107: count 26 gives 104, count
			// 27 gives 108 % 107 = 1. XUP moves right and XDOWN moves left by the same amount from
			// their saved bases.
			int ps = (count * 4) % 107;
			int wait = count % 30;
			bossObj[BOSS_OBJ_XUP].GetComponent<RectTransform>().anchoredPosition = new Vector2( bossXUp.x + ps , bossXUp.y);
			bossObj[BOSS_OBJ_XDOWN].GetComponent<RectTransform>().anchoredPosition = new Vector2( bossXDown.x - ps, bossXDown.y);
			// In each 30-frame cycle, WARNING1 shows for wait 6 to 24 (19 frames) and WARNING0 for
			// the other 11, so exactly one of the pair is active.
			if (wait > 5 && wait < 25) {
				bossObj[ BOSS_OBJ_WARNING0 ].SetActive( false );
				bossObj[ BOSS_OBJ_WARNING1 ].SetActive( true );
			} else {
				bossObj[ BOSS_OBJ_WARNING0 ].SetActive( true );
				bossObj[ BOSS_OBJ_WARNING1 ].SetActive( false );
			}
			if (waitTime < 0) {
				waitTime = 33;
				state = State.BOSS_FINAL;
			}
			break;
		case State.BOSS_FINAL:
			// Reverse of BOSS_START: closes the y scale from 1 back to 0.
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero( MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_BOSS], new Vector2( 1, 1 ), new Vector2( 1, 0 ), EffectMsg.MOVE_TIME);
			state = State.BOSS_FINAL_WAIT;
			break;
		case State.BOSS_FINAL_WAIT:
			if(unitMoveObject.IsMoveEnd()) {
				waitTime = 30;
				state = State.END;
			}else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
			
		}
	}


	/// <summary>
	/// param reaches only the start and wave setups; the boss setup takes none.
	/// </summary>
	private void Initialize( MsgState msg_state, int param )
	{
		msgState = msg_state;
		if (msgState == MsgState.MSG_START) {
			msgStartInit( param );
		}else if (msgState == MsgState.MSG_WAVE) {
			msgWaveInit( param );
		}else if (msgState == MsgState.MSG_BOSS) {
			msgBossInit();
		}
	}

	private void msgStartInit( int param ) {
		subObj[SUB_OBJ_START].SetActive( true );
		subObj[SUB_OBJ_WAVE].SetActive( false );
		subObj[SUB_OBJ_BOSS].SetActive( false );
		startObj[START_OBJ_START].GetComponent<RectTransform>().localScale = new Vector2( 1, 0);
		state = State.START_START;
	}

	private void msgWaveInit( int param ) {
		subObj[SUB_OBJ_START].SetActive( false );
		subObj[SUB_OBJ_WAVE].SetActive( true );
		subObj[SUB_OBJ_BOSS].SetActive( false );
		// param <= 0 selects the final-wave banner, started further off at 640; any other value is
		// a wave number, started at 520.
		if (param <= 0) {
			wavePos = 640;
			waveObj[WAVE_OBJ_WAVE1].SetActive( false );
			waveObj[WAVE_OBJ_WAVE2].SetActive( false );
			waveObj[WAVE_OBJ_WAVE3].SetActive( false );
			waveObj[WAVE_OBJ_WAVE4].SetActive( false );
			waveObj[WAVE_OBJ_WAVE5].SetActive( false );
			waveObj[WAVE_OBJ_FINAL].SetActive( true );
		} else {
			wavePos = 520;
			waveObj[WAVE_OBJ_WAVE1].SetActive( false );
			waveObj[WAVE_OBJ_WAVE2].SetActive( false );
			waveObj[WAVE_OBJ_WAVE3].SetActive( false );
			waveObj[WAVE_OBJ_WAVE4].SetActive( false );
			waveObj[WAVE_OBJ_WAVE5].SetActive( false );
			waveObj[WAVE_OBJ_FINAL].SetActive( false );
			// Wave numbers map by offset: param 3 gives 1 + 2 = 3, WAVE_OBJ_WAVE3; the named
			// constants cover param 1 to 5.
			waveObj[WAVE_OBJ_WAVE1 + (param - 1)].SetActive( true );
		}
		// Sets the start x before WAVE_START arms the slide, so the slide begins from here.
		subObj[SUB_OBJ_WAVE].GetComponent<RectTransform>().anchoredPosition = new Vector2( wavePos, 0);
		state = State.WAVE_START;
	}
	
	private void msgBossInit() {
		subObj[SUB_OBJ_START].SetActive( false );
		subObj[SUB_OBJ_WAVE].SetActive( false );
		subObj[SUB_OBJ_BOSS].SetActive( true );
		subObj[SUB_OBJ_BOSS].GetComponent<RectTransform>().localScale = new Vector2( 1, 0);
		// Saves the stripes' anchored positions so BOSS_WAIT2 offsets from fixed bases instead of
		// accumulating each frame.
		Vector2 pos = bossObj[BOSS_OBJ_XUP].GetComponent<RectTransform>().anchoredPosition;
		bossXUp = new Vector2( pos.x, pos.y);
		pos = bossObj[BOSS_OBJ_XDOWN].GetComponent<RectTransform>().anchoredPosition;
		bossXDown = new Vector2( pos.x, pos.y);
		state = State.BOSS_START;
	}
	
	public bool IsActiveAndEnabled()
	{
		// False only after a run reaches END; before Initialize, state is NONE, so this also
		// returns true.
		if (state == State.END) {
			return false;
		}
		return true;
	}
}
