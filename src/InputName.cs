/*
 * Shows a window for entering a player name and reports whether a valid name was accepted. Update
 * runs a State machine: a scale-in animation, then INPUT_NAME, which every frame enables the OK
 * button only while the text is non-empty. Once OnExecButtonClick has set ExecStatus, INPUT_NAME
 * checks that the name is 1 to 12 characters long. A valid name starts the scale-out toward
 * SCENE_SUCCESS, and the back button starts it toward SCENE_END; nextState carries that choice
 * across the animation. Callers must call Initialize, poll IsActiveAndEnabled, and then read
 * IsSuccess, IsExec and getUserName.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputName : MonoBehaviour
{
	// 移動時間
	public const int MOVE_TIME = 10;

	// オブジェクト
	public const int OBJ_MINE = 0;         //  自分
	public const int BACK_BUTTON = 1;	   //  戻るボタン
	public const int EXEC_BUTTON = 2;	   //	実行ボタン
	public const int INPUT_NAME_OBJ_MAX = 3;      //  最大オブジェクト数

	private State state;
	/// <summary>
	/// Holds the state to enter once the closing animation ends; it is set together with
	/// INPUT_NAME_OUT.
	/// </summary>
	private State nextState;

	// オブジェクト
	public GameObject[] inputNameObj;

	// テキスト
	public Text[] inputNameText;
	public Text[] inputText;

	public InputField[] inputFieldObj;

	/// <summary>
	/// 0 while waiting, 1 after OK is pressed, -1 after back is pressed; callers read it through
	/// IsExec.
	/// </summary>
	private int ExecStatus = 0;
    private DataBase.UsrEntry usrEntry;
    private string userName;

	private DataBase.DB_Result take_over_res;

	private SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();

	//状態
	public enum State
	{
		NONE = 0,

		INPUT_NAME_IN,
		INPUT_NAME_IN_WAIT,
		
		INPUT_NAME,
		INPUT_NAME_WAIT,

		INPUT_NAME2,
		INPUT_NAME2_WAIT,

		INPUT_NAME_OUT,
		INPUT_NAME_OUT_WAIT,

		INPUT_NAME_ERROR,
		INPUT_NAME_ERROR_WAIT,

		SCENE_SUCCESS,
		SCENE_END,
	};

	void Start()
	{    }

	void Update()
	{

		switch (state)
		{
		case State.INPUT_NAME_IN:
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(SE.Utility.MovePosition.MoveState.MoveLinier, inputNameObj[OBJ_MINE], new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
			state = State.INPUT_NAME_IN_WAIT;
			break;

		case State.INPUT_NAME_IN_WAIT:
			if (unitMoveObject.IsMoveEnd() == true)
			{
				state = State.INPUT_NAME;
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;

		case State.INPUT_NAME_OUT:
			unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, inputNameObj[OBJ_MINE], new Vector2(1.0f, 1.0f), new Vector2(0.0f, 0.0f), MOVE_TIME);
			state = State.INPUT_NAME_OUT_WAIT;
			break;

		case State.INPUT_NAME_OUT_WAIT:
			if (unitMoveObject.IsMoveEnd() == true)
			{
				// The closing animation ends in whichever outcome was chosen earlier:
				// SCENE_SUCCESS or SCENE_END.
				state = nextState;
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		
		case State.INPUT_NAME:
			if (ExecStatus != 0)
			{
				state = State.INPUT_NAME_WAIT;
                DataBase.UsrEntry entry = UserParameter.Instance.GetEntry();

                string id = entry.user_id.ToString();
                // The name is read from the display Text inputNameText[0], not from the
                // InputField.
                userName = inputNameText[0].text;

                //   名前の文字数が範囲外なので最初に戻る
                if (userName.Length < 1)
                {
					ExecStatus = 0;
                    state = State.INPUT_NAME;
					break;
                }

                if (userName.Length > 12)
                {
					ExecStatus = 0;
                    state = State.INPUT_NAME;
					break;
                }

				state = State.INPUT_NAME_OUT;
				nextState = State.SCENE_SUCCESS;
			}
			else
			{
				userName = inputNameText[0].text;
                // With no OK press pending, keeps the OK button disabled while the text is empty.
                if (userName.Length < 1)
                {
					inputNameObj[EXEC_BUTTON].GetComponent<Button>().interactable = false;
                }
				else 
				{
					inputNameObj[EXEC_BUTTON].GetComponent<Button>().interactable = true;
				}
			}
			break;
		
		case State.INPUT_NAME_WAIT:
			//	何もしない
			break;
		
		case State.INPUT_NAME_ERROR:
			// Shows a message in inputNameText[2] and returns to entry with the OK request
			// cleared.
			inputNameText[2].text = Define.takeOverExeMsg[1];
			state = State.INPUT_NAME;
			ExecStatus = 0;
			break;

		default:
			break;
		}
		return;
	}

	// 初期化
	public void Initialize()
	{
        usrEntry = UserParameter.Instance.GetEntry();
		// OK stays disabled until INPUT_NAME sees non-empty text.
		inputNameObj[EXEC_BUTTON].GetComponent<Button>().interactable = false;
		state = State.INPUT_NAME_IN;
		inputFieldObj[0].text = string.Empty;
		ExecStatus = 0;
	}

	// 終了したかどうか
	public bool IsActiveAndEnabled()
	{
		// A successful name and a cancel both end the window; use IsSuccess to tell them apart.
		if (state == State.SCENE_END || state == State.SCENE_SUCCESS)
		{
			return false;
		}

		return true;
	}

	public bool IsSuccess()
	{
		if (state == State.SCENE_SUCCESS)
		{
			return true;
		}
		return false;
	}

	public int IsExec()
	{
		return ExecStatus;
	}
	
	public string getUserName()
	{
		return userName;
	}

	// 戻るボタンが押されたら
	public void OnBackButtonClick()
	{
		// This handler does not check the current state; any press restarts the closing animation
		// toward SCENE_END.
		SoundManager.Instance.playSE(SoundManager.SE_OK);
		state = State.INPUT_NAME_OUT;
		nextState = State.SCENE_END;
		ExecStatus = -1;
	}

	// ＯＫボタンが押されたら
	public void OnExecButtonClick()
	{
		SoundManager.Instance.playSE(SoundManager.SE_OK);
		// Only records the request; the length check runs on the next Update while the state is
		// INPUT_NAME.
		ExecStatus = 1;
	}
}
