/*
 * Plays a win or lose result display on child objects through a state machine that advances one
 * step per Update. Initialize stores the outcome and first-clear flag, loads the stage record,
 * hides the win, lose and bonus objects and picks the win or lose start state. On a win, the win
 * object is moved in; on a first clear the code then waits and shows a bonus line built from the
 * stage's bonus record. On a loss, the lose object is moved in two stages. Both paths count down a
 * frame timer and reach END, where IsActiveAndEnabled returns false; End jumps there at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultMsg : MonoBehaviour
{
	public enum State{
		NONE = 0,		///<何もない
		WIN_START,		///<勝利演出開始
		WIN_WAIT,		///<勝利演出待ち
		WIN_FIRST,		///<初回勝利
		WIN_END,		///<勝利演出終了
		WIN_WAIT2,		///<勝利演出終了待ち
		WIN_WAIT3,		///<フレームアウト待ち
		LOSE_START,		///<負け演出開始
		LOSE_WAIT,		///<負け演出待ち
		LOSE_WAIT2,		///<負け演出バウンド待ち
		LOSE_END,		///<負け演出終了
		LOSE_WAIT3,		///<フレームアウト待ち
		END,			///<終了
	};

	public const int MOVE_TIME = 10;									///<移動時間

	private State state;												///<状態
	public GameObject[] subObj;											///<SUBオブジェクト

	private const int SUB_OBJ_MINE = 0;									///<オブジェクト
	private const int SUB_OBJ_WIN = 1;									///<勝利演出
	private const int SUB_OBJ_LOSE = 2;									///<敗北演出
	private const int SUB_OBJ_BONUS = 3;								///<初回ボーナス
	private const int SUB_OBJ_BONUS_TEXT = 4;							///<初回ボーナステキスト
	private const int SUB_OBJ_MAX = 5;									///<作成オブジェクト数

	/// <summary>
	/// Every move shares this object. The lose path reconfigures it as soon as the first move ends,
	/// so only one move is active at a time.
	/// </summary>
	private SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();//!< 移動クラス

	private bool winFlag;												///<勝利フラグ
	private int stageId;												///<ステージID
	private int mapId;													///<マップID
	private bool firstFlag = true;										///<初回フラグ
	private int bonusId;												///<ボーナスID
	private string bonusMsg;											///<ボーナスメッセージ

	private DataBase.MstBattleStage mstBattleStage;						///<バトルステージマスター
	private DataBase.MstBattleStage[] mstBattleStageAll;				///<バトルステージマスター
	private DataBase.MstBonus mstBonus;									///<ボーナスマスター
	private DataBase.UsrBattleMap usrBattleMap;							///<バトルマップ

	/// <summary>
	/// Counts down by one per Update in the wait states. Each wait ends on the first frame the
	/// timer drops below zero.
	/// </summary>
	private int timer = 0;												///<タイマー

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		switch(this.state){
		case State.WIN_START:
			{
				this.subObj[SUB_OBJ_WIN].SetActive(true);
				this.subObj[SUB_OBJ_WIN].GetComponent<RectTransform>().localScale = new Vector2(0f, 0f);
				// The win object is activated at scale 0, and the move is set up from (10,10) to
				// (1,1) over MOVE_TIME. Stepping starts on the next Update.
				this.unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, this.subObj[SUB_OBJ_WIN], new Vector2(10f, 10f), new Vector2(1f, 1f), MOVE_TIME);
				this.state = State.WIN_WAIT;
			}
			break;
		case State.WIN_WAIT:
			if(this.unitMoveObject.IsMoveEnd()){
				this.state = State.WIN_FIRST;
			}else{
				this.unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.WIN_FIRST:
			if(this.firstFlag){
				// Starting at 30, WIN_WAIT2 ends on its 31st Update, when the timer reaches -1.
				// Non-first wins skip this countdown and the bonus line entirely.
				this.timer = 30;			//!< 演出2秒待つ
				this.state = State.WIN_WAIT2;
			}else{
				this.state = State.WIN_END;
			}
			break;
		case State.WIN_WAIT2:
			this.timer--;
			if(this.timer < 0){
				//!< 初回かどうかの確認
				if(this.firstFlag){
					//!< ここではボーナスを作るだけ
					this.bonusId = this.mstBattleStage.bonus_id;
					// A bonus_id of 0 or a missing bonus record leaves the bonus object hidden.
					// Either way, the state still moves on to WIN_END.
					if(this.bonusId != 0){
						this.mstBonus = Parameter.Instance.GetBonus(this.bonusId);
						if(this.mstBonus != null){
							//!< ボーナスがある場合

							//!< アイテム名取得
							this.bonusMsg = SE.Utility.mstBonusUtil.getBonusStringByMstBonus(this.mstBonus);
							// The quantity follows a multiplication sign, so a bonus_item_num of 3
							// makes the line end in ×3.
							this.bonusMsg += "×" + this.mstBonus.bonus_item_num.ToString();

							this.subObj[SUB_OBJ_BONUS].SetActive(true);
							this.subObj[SUB_OBJ_BONUS_TEXT].GetComponent<Text>().text = "初防衛ボーナス　" + this.bonusMsg;
						}
					}
				}
				this.state = State.WIN_END;
			}
			break;
		case State.WIN_END:
			// Starting from 60, WIN_WAIT3 runs 61 Updates before END.
			this.timer = 60;	//!< フレームアウトまで1.5秒
			this.state = State.WIN_WAIT3;
			break;
		case State.WIN_WAIT3:
			this.timer--;
			if(this.timer < 0){
				this.timer = 20;
				this.state = State.END;
			}
			break;
		case State.LOSE_START:
			{
				this.subObj[SUB_OBJ_LOSE].SetActive(true);
				// Placed at y 800. The first move runs in Y toward (0,80) with MoveAccel, and it
				// is stepped with the position variant rather than the scale one.
				this.subObj[SUB_OBJ_LOSE].GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 800f);
				this.unitMoveObject.SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveAccel, SE.Utility.MovePosition.MoveDirection.MoveY, this.subObj[SUB_OBJ_LOSE], new Vector2(0f, 80f), MOVE_TIME);
				this.state = State.LOSE_WAIT;
			}
			break;
		case State.LOSE_WAIT:
			if(this.unitMoveObject.IsMoveEnd()){
				// The second move starts from the object's current position and runs toward
				// (0,140) over 20 steps.
				this.unitMoveObject.SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveJump, SE.Utility.MovePosition.MoveDirection.MoveY, this.subObj[SUB_OBJ_LOSE], new Vector2(0f, 140f), 20);
				this.state = State.LOSE_WAIT2;
			}else{
				this.unitMoveObject.CalcMoveValueGameObject();
			}
			break;
		case State.LOSE_WAIT2:
			if(this.unitMoveObject.IsMoveEnd()){
				this.state = State.LOSE_END;
			}else{
				this.unitMoveObject.CalcMoveValueGameObject();
			}
			break;
		case State.LOSE_END:
			// Starting from 120, LOSE_WAIT3 runs 121 Updates before END.
			this.timer = 120;
			this.state = State.LOSE_WAIT3;
			break;
		case State.LOSE_WAIT3:
			this.timer--;
			if(this.timer < 0){
				this.timer = 20;
				this.state = State.END;
			}
			break;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="win_flag">勝利したか、失敗したか。</param>
	/// <param name="map_id">マップID</param>
	/// <param name="stage_id">ステージID</param>
	/// <param name="first_flag">初回か</param>
	public void Initialize(bool win_flag, int map_id, int stage_id, bool first_flag){
		// Must run before Update does anything, since the default state NONE has no case. Calling
		// it again restarts the chosen path.
		this.winFlag = win_flag;
		this.mapId = map_id;
		this.stageId = stage_id;
		this.firstFlag = first_flag;

		mstBattleStage = Parameter.Instance.GetBattleStageByStageId(this.stageId);
		mstBattleStageAll = Parameter.Instance.GetBattleStageByMapIdAll(this.mapId);
		usrBattleMap = UserParameter.Instance.GetBattleMap2();

		this.subObj[SUB_OBJ_WIN].SetActive(false);
		this.subObj[SUB_OBJ_LOSE].SetActive(false);
		this.subObj[SUB_OBJ_BONUS].SetActive(false);
		this.bonusId = 0;

		this.timer = 60;	//!< フレームアウトまで1.5秒

		if(winFlag){
			this.state = State.WIN_START;
		}else{
			this.state = State.LOSE_START;
		}
	}

	/// <summary>
	/// 終わり
	/// </summary>
	public void End(){
		// No Update case handles END, so the component idles after this. The bonus text object is
		// not toggled here.
		this.subObj[SUB_OBJ_WIN].SetActive(false);
		this.subObj[SUB_OBJ_LOSE].SetActive(false);
		this.subObj[SUB_OBJ_BONUS].SetActive(false);
		this.state = State.END;
	}

	/// <summary>
	/// 終わっているか
	/// </summary>
	/// <returns>終わっている場合false.</returns>
	public bool IsActiveAndEnabled(){
		if(this.state == State.END){
			return false;
		}else{
			return true;
		}
	}
}
