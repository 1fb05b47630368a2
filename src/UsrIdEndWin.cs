/*
 * Shows a window that pops open by scaling from zero to full size, displays the serialized user ID
 * kept in the other-parameter data, and shrinks back to zero when the back button is pressed.
 * makeUserIdEndWin loads the prefab, parents it and calls Initialize, which arms the opening
 * state. Update then steps the state machine once per frame: start the open tween, advance it
 * until it ends, idle, then start and advance the close tween. Callers poll IsActiveAndEnabled,
 * which turns false once the close finishes and SCENE_END is reached.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.NetClient;
using DataBase;

using SE.Utility;


/* ユーザＩＤ引き継ぎ登録完了ウィンドウ */
public class UsrIdEndWin : MonoBehaviour {
    public enum State {
		NONE,
        USR_ID_END_IN,
        USR_ID_END_IN_WAIT,
        USR_ID_END,
        USR_ID_END_OUT,
        USR_ID_END_OUT_WAIT,
        SCENE_END,
    }

	public const int	MOVE_TIME = 10;
	
	public const int	OBJ_MINE = 0;				// ウィンドウ本体
	public const int	BACK_BUTTON = 1;			// 戻るボタン
    public const int EXEC_BUTTON = 2;           // 実行ボタン


	public const int	USR_ID_OBJ_MAX = 2;

	State	state;
    public GameObject[] usrIdObj;
    public Text[]       usrIdText;  /* 0:メッセージ */

    private MovePosition unitMoveObject = new MovePosition();

    /* ウィンドウ作成 */
    public static UsrIdEndWin makeUserIdEndWin(Transform t_parent)
    {
        GameObject prefab_resource = Resources.Load("Prefab/UserIdEndWin") as GameObject;
        GameObject obj = (GameObject)Instantiate(prefab_resource);
        UsrIdEndWin usr_id_win = obj.GetComponent<UsrIdEndWin>();
        // Passing false to SetParent keeps the prefab's local position and scale relative to the
        // new parent instead of preserving its world position.
        obj.transform.SetParent(t_parent, false);

        usr_id_win.Initialize();
        return usr_id_win;
    }

    // Use this for initialization
    void Start () {
    }

    // Update is called once per frame
    void Update () {
        switch( state ){
        case State.USR_ID_END_IN:
            // Only arms the tween and leaves at once; the WAIT state that follows advances it on
            // later frames.
            unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(MovePosition.MoveState.MoveLinier, usrIdObj[OBJ_MINE], new Vector2(0, 0), new Vector2(1, 1), MOVE_TIME);
			state = State.USR_ID_END_IN_WAIT;
            break;
		case State.USR_ID_END_IN_WAIT:
			if(unitMoveObject.IsMoveEnd()){
				state = State.USR_ID_END;
			}
			else{
                unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.USR_ID_END_OUT:
            unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, usrIdObj[OBJ_MINE], new Vector2(1, 1), new Vector2(0, 0), MOVE_TIME);
			state = State.USR_ID_END_OUT_WAIT;
			break;
		case State.USR_ID_END_OUT_WAIT:
			if(unitMoveObject.IsMoveEnd()){
				state = State.SCENE_END;
			}
			else{
                unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
        default:
            break;
        }
	}
	
	public void Initialize()
    {
        state = State.USR_ID_END_IN;
        OtherParam other_param = UserParameter.Instance.GetOtherParameter();
        usrIdText[0].text = other_param.serializeUserId;
    }
	
	public bool IsActiveAndEnabled(){
		if( state == State.SCENE_END) return false;
		return true;
	}

	public void OnBackButtonClick()
    {
        SoundManager.Instance.playSE(SoundManager.SEKind.SE_CANSEL);        //キャンセルSE再生
        // Back can be pressed in any state, even while the window is still opening; the close
        // tween is then given a start scale of 1,1 whatever the current size is.
        state = State.USR_ID_END_OUT;
    }
}
