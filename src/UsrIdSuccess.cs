/*
 * Shows a message window that scales open from zero, displays the first take-over success message,
 * and scales shut when the back button is pressed. No factory method exists here, so the owner
 * must call Initialize after getting the component; until then state keeps its default NONE and
 * Update does nothing. Update advances the open tween each frame until it ends, idles in
 * USR_ID_END, then runs the close tween and settles in SCENE_END, where IsActiveAndEnabled returns
 * false for the owner polling it.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.NetClient;
using DataBase;
using SE.Utility;

/* ユーザＩＤ引き継ぎ成功ウィンドウ */
public class UsrIdSuccess : MonoBehaviour
{
    public enum State
    {
        NONE,
        USR_ID_END_IN,
        USR_ID_END_IN_WAIT,
        USR_ID_END,
        USR_ID_END_OUT,
        USR_ID_END_OUT_WAIT,
        SCENE_END,
    }

    public const int MOVE_TIME = 10;

    public const int OBJ_MINE = 0;               // ウィンドウ本体
    public const int BACK_BUTTON = 1;            // 戻るボタン
    public const int EXEC_BUTTON = 2;           // 実行ボタン


    public const int USR_ID_OBJ_MAX = 2;

    State state;
    public GameObject[] usrIdObj;
    public Text[] usrIdText;  /* 0:メッセージ */

    private MovePosition unitMoveObject = new MovePosition();


    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        switch (state) {
            case State.USR_ID_END_IN:
                unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(MovePosition.MoveState.MoveLinier, usrIdObj[OBJ_MINE], new Vector2(0, 0), new Vector2(1, 1), MOVE_TIME);
                state = State.USR_ID_END_IN_WAIT;
                break;
            case State.USR_ID_END_IN_WAIT:
                if (unitMoveObject.IsMoveEnd()) {
                    // The window stays here at full size until OnBackButtonClick moves it on to
                    // the close animation.
                    state = State.USR_ID_END;
                }
                else {
                    unitMoveObject.CalcMoveValueGameObjectScale();
                }
                break;
            case State.USR_ID_END_OUT:
                unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, usrIdObj[OBJ_MINE], new Vector2(1, 1), new Vector2(0, 0), MOVE_TIME);
                state = State.USR_ID_END_OUT_WAIT;
                break;
            case State.USR_ID_END_OUT_WAIT:
                if (unitMoveObject.IsMoveEnd()) {
                    // Terminal state; nothing in Update leaves it.
                    state = State.SCENE_END;
                }
                else {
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
        // Reads index 0 of the shared message table, so that table must hold at least one entry.
        usrIdText[0].text = Define.takeOverSuccessMsg[0];
    }

    public bool IsActiveAndEnabled()
    {
        if (state == State.SCENE_END)
            return false;
        return true;
    }


    public void OnBackButtonClick()
    {
        SoundManager.Instance.playSE(SoundManager.SEKind.SE_CANSEL);        //キャンセルSE再生
        state = State.USR_ID_END_OUT;
    }
}
