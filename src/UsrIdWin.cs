/*
 * Runs a user ID window in one of two modes chosen at creation: mode 0 registers a take-over ID
 * for the current account, and any other mode checks an entered ID and password with the server
 * and, on success, loads that account's data. Update is a per-frame state machine: open tween,
 * wait for the exec button, validate, send a request, then idle in a WAIT state while the server
 * callbacks rewrite state. Each request registers an error callback first and clears it when
 * either callback fires, with is_connect and err_result telling the owner whether a call is
 * pending or has failed.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.NetClient;
using DataBase;

using SE.Utility;


/* ユーザＩＤ引き継ぎ登録実行ウィンドウ */
public class UsrIdWin : MonoBehaviour{
	public enum State{
		NONE,
        USR_ID_IN,
        USR_ID_IN_WAIT,
        USR_ID,
		USR_ID_WAIT,
        USR_ID2,
        USR_ID2_WAIT,
        USR_ID_OUT,
        USR_ID_OUT_WAIT,
        USR_ID_ERROR,
        USR_ID_ERROR_WAIT,
        USR_DATA_LOAD,
        USR_DATA_LOAD_WAIT,
        USR_ERASE_OUT,
        SCENE_SUCCESS,
        SCENE_END,
    }

	public const int	MOVE_TIME = 10;

	public const int	OBJ_MINE = 0;				// ウィンドウ本体
	public const int	BACK_BUTTON = 1;			// 戻るボタン
    public const int EXEC_BUTTON = 2;           // 実行ボタン


	public const int	USR_ID_OBJ_MAX = 2;

	/// <summary>
	/// nextState decides where USR_ID_OUT_WAIT goes once the close tween ends: SCENE_END after back
	/// or a registration, SCENE_SUCCESS after a take-over reload.
	/// </summary>
	State	state, nextState;
    public GameObject[] usrIdObj;
    public Text[]       usrIdText;  /* 2:メッセージ */
    public Text[]       inputText;  /* 0:ユーザID,1:パスワード */
    public InputField[] inputFieldObj;
    /// <summary>
    /// 0 means idle, 1 means exec was pressed and not yet handled, -1 means back was pressed;
    /// owners read it through IsExec.
    /// </summary>
    int ExecStatus = 0;
    int usrIdMode = 0;             /* 0:新規登録,1:引き継ぎ実行 */
    DataBase.DB_Result take_over_res;
    bool is_connect = false;
    /// <summary>
    /// Non-null while the last request's failure is unhandled; Update does nothing until
    /// ClearConnect resets it.
    /// </summary>
    DataBase.DB_Result err_result = null;
    private MovePosition unitMoveObject = new MovePosition();

    //通信中か
    public bool IsConnect()
    {
        return is_connect;
    }

    public DataBase.DB_Result GetErrResult()
    {
        return err_result;
    }

    /// <summary>
    /// The owner calls this after handling GetErrResult so that Update resumes; a state set by the
    /// error callback, such as USR_ID_ERROR, then runs on the next frame.
    /// </summary>
    public void ClearConnect()
    {
        is_connect = false;
        err_result = null;
    }

	/* ウィンドウ作成 */
	public static UsrIdWin makeUserIdWin(Transform t_parent, int mode){
		GameObject prefab_resource = Resources.Load("Prefab/UserIdWin") as GameObject;
		GameObject obj = (GameObject)Instantiate(prefab_resource);
		UsrIdWin usr_id_win = obj.GetComponent<UsrIdWin>();
		obj.transform.SetParent(t_parent, false);
		
		usr_id_win.Initialize(mode);
		return usr_id_win;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        // Freezes the whole state machine while a server error is pending, so any message that
        // error leads to appears only after ClearConnect.
        if (err_result != null)
        {
            return;
        }

		switch( state ){
		case State.USR_ID_IN:
            unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(MovePosition.MoveState.MoveLinier,usrIdObj[OBJ_MINE], new Vector2(0, 0), new Vector2(1, 1), MOVE_TIME);
			state = State.USR_ID_IN_WAIT;
			break;
		case State.USR_ID_IN_WAIT:
			if(unitMoveObject.IsMoveEnd()){
				state = State.USR_ID;
			}
			else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.USR_ID_OUT:
            unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, usrIdObj[OBJ_MINE], new Vector2(1, 1), new Vector2(0, 0), MOVE_TIME);
			state = State.USR_ID_OUT_WAIT;
			break;
		case State.USR_ID_OUT_WAIT:
			if(unitMoveObject.IsMoveEnd()){
				// Jumps to whatever back, a registration or a reload chose, so one close animation
				// serves every exit.
				state = nextState;
			}
			else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
        // Hides the window at once by snapping its scale to zero and its position to the origin,
        // skipping the tween.
        case State.USR_ERASE_OUT:
            {
                RectTransform rect = usrIdObj[OBJ_MINE].GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(0, 0);
                rect.localScale = new Vector2(0, 0);
                state = State.SCENE_END;
            }
            break;
        case State.USR_ID:
            // Reacts only after OnExecButtonClick set ExecStatus. State moves to USR_ID_WAIT
            // first, so a request that was sent is not sent again next frame, and each validation
            // failure puts it back to USR_ID with ExecStatus 0 to wait for another press.
            if (ExecStatus != 0) {
                state = State.USR_ID_WAIT;

                // 引き継ぎ実行時
                if (usrIdMode != 0) { 
                    string userIdStr = inputText[0].text;
                    string pw = inputText[1].text;
                    // An empty ID is rejected without contacting the server; the password is not
                    // checked here.
                    if(userIdStr == string.Empty){
                        ExecStatus = 0; 	/* エラー表示 */
				        usrIdText[2].text = Define.takeOverMsg[4];		/* ユーザＩＤ入力してください */
                        state = State.USR_ID;
                    }
                    else {
                        TakeOverExe();
                    }
                }
                else {
                    // Registration pairs the account's numeric user_id from the entry with the
                    // entered ID.
                    DataBase.UsrEntry entry = UserParameter.Instance.GetEntry();
                    string b_usr_id = entry.user_id.ToString();             // データベースから取得したユーザＩＤ

                    string new_usr_id = usrIdText[0].text;                  // 新規登録で入力されたユーザＩＤ
                    string new_pw = usrIdText[1].text;                      // 確認用に入力されたユーザＩＤ

                    // 入力チェック
                    if( new_usr_id != new_pw ){
                        ExecStatus = 0; 	/* エラー表示 */
                        usrIdText[2].text = Define.takeOverMsg[1];      //ユーザIDが確認用と違う
                        state = State.USR_ID;
                    }
                    else if (new_usr_id.Length < 6) {
                        ExecStatus = 0; 	/* エラー表示 */
                        usrIdText[2].text = Define.takeOverMsg[2];      //ユーザIDが6文字未満
                        state = State.USR_ID;
                    }
                    else if (new_usr_id.Length > 12) {
                        ExecStatus = 0; 	/* エラー表示 */
                        usrIdText[2].text = Define.takeOverMsg[3];      //ユーザIDが12文字を超える
                        state = State.USR_ID;
                    }
                    else{
                        // 引き継ぎ登録実行
                        RegistTakeOverInfo(b_usr_id, new_usr_id);
                    }
                }
            }
            break;
        case State.USR_ID_WAIT:
            break;
        case State.USR_DATA_LOAD:
            // State changes before the call, so this branch runs once even if the reply arrives on
            // a later frame.
            state = State.USR_DATA_LOAD_WAIT;
            ReloadUserData();       // ユーザデータ再ロード
            break;
        case State.USR_DATA_LOAD_WAIT:
            break;
        // Reached from a rejected take-over; resetting ExecStatus lets the next exec press retry.
        case State.USR_ID_ERROR:
            usrIdText[2].text = Define.takeOverExeMsg[1];		/* ユーザＩＤ／パスワードが違います */
            state = State.USR_ID;
            ExecStatus = 0;
            break;

        default:
            break;
        }
    }
	
	/// <summary>
	/// Resets the message, both input fields and ExecStatus, so a reused window starts empty, then
	/// arms the open tween.
	/// </summary>
	public void Initialize(int Mode){
        usrIdMode = Mode;                       /* 実行モードセット */
		state = State.USR_ID_IN;
        if (usrIdMode != 0) {
            usrIdText[2].text = Define.takeOverExeMsg[0];		/* ユーザＩＤ／パスワードを入力してください */
        }
        else{
		    usrIdText[2].text = Define.takeOverMsg[0];		    /* ユーザＩＤ／パスワードを設定してください */
        }
        inputFieldObj[0].text = string.Empty;
        inputFieldObj[1].text = string.Empty;
        ExecStatus = 0;
	}
	
	public bool IsActiveAndEnabled(){
		// Both end states report inactive; IsSuccess tells them apart.
		if( state == State.SCENE_END || state == State.SCENE_SUCCESS)
			return false;
		return true;
	}
	public bool IsSuccess(){
		if( state == State.SCENE_SUCCESS)
			return true;
		return false;
	}
	
    /* ボタンクリック */
    public int IsExec()
    {
        return ExecStatus;
    }

    public void OnBackButtonClick()
    {
        SoundManager.Instance.playSE(SoundManager.SEKind.SE_CANSEL);        //キャンセルSE再生
        state = State.USR_ID_OUT;
        nextState = State.SCENE_END;
        ExecStatus = -1;
    }

    public void OnExecButtonClick()
    {
        SoundManager.Instance.playSE(SoundManager.SEKind.SE_CANSEL);        //キャンセルSE再生
        ExecStatus = 1;
    }

    /* ユーザデータ再ロード */
    void ReloadUserData()
    {
        is_connect = true;
        err_result = null;
        // Registered before the request so that a failure lands here. It leaves state in
        // USR_DATA_LOAD_WAIT, which Update never leaves on its own, so after ClearConnect only
        // OnBackButtonClick moves the window on.
        SE.NetClient.ServerControl.Instance.SetErrorCallBack(delegate(DataBase.DB_Result res)
        {
            if (res == null)
            {
                Debug.Log(this.ToString() + " : rc-1");
                state = State.USR_DATA_LOAD_WAIT;
                // A null result becomes a DB_Result with rc -1, so the owner still gets a non-null
                // result to read after this failure.
                err_result = new DataBase.DB_Result();
                err_result.rc = -1;
            }
            else
            {
                Debug.Log(this.ToString() + " : rc" + res.rc.ToString() + " " + res.err);
                state = State.USR_DATA_LOAD_WAIT;
                err_result = res;
            }

            SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
            is_connect = false;
        });


        // On success the fetched text replaces the user parameters and the window closes toward
        // SCENE_SUCCESS.
        SE.NetClient.ServerControl.Instance.GetUserInfo(new int[] { UserParameter.Instance.UserID }, 1104899u, string.Empty, delegate(string text)
        {
            //ユーザーデータセット
            UserParameter.Instance.SetUserParameter(text);

            //成功ウィンドウを出すので外す
            state = State.USR_ID_OUT;
            nextState = State.SCENE_SUCCESS;
            SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
            is_connect = false;
            err_result = null;
        });
    }

	/* ユーザＩＤ/パスワードサーバーチェック */
	void TakeOverExe(){
           
	    is_connect = true;
        err_result = null;


        // エラー時
        SE.NetClient.ServerControl.Instance.SetErrorCallBack(delegate (DataBase.DB_Result res)
        {

            // Both error paths route to USR_ID_ERROR, but because err_result is set, Update waits
            // for ClearConnect before showing the wrong-ID message.
            if (res == null)
            {
                Debug.Log(this.ToString() + " : rc-1");

                state = State.USR_ID_ERROR;
                err_result = new DataBase.DB_Result();
                err_result.rc = -1;
            }
            else
            {
                Debug.Log(this.ToString() + " : rc" + res.rc.ToString() + " " + res.err);

                state = State.USR_ID_ERROR;
                err_result = res;
            }

            SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
            is_connect = false;

        });


        string userId = inputText[0].text;
        string password = inputText[1].text;

        ServerControl.Instance.TakeOverExe(userId, password, "2000/01/01 00:00:00", null, delegate(string jsonStr)
            {
                Debug.Log("jsonStrGetItem" + jsonStr);
                take_over_res = Json.Deserialize<DataBase.DB_Result>(jsonStr);
                // This rc and err pair is treated as a rejected ID or password. err_result stays
                // null, so unlike the error callback path, the USR_ID_ERROR message appears on the
                // next frame.
                if( take_over_res.rc == 6 && take_over_res.err == "E-0064")
                {
                   //エラーメッセージ
                    state = State.USR_ID_ERROR;
                    is_connect = false;
                    SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);

                    return;
                }

                //ユーザーID取得
                DataBase.TakeOverExe_Res transeData = Json.Deserialize<DataBase.TakeOverExe_Res>(jsonStr);
                int uid = transeData.uid;
                //ユーザーIDセット
                SaveDataUser userData = new SaveDataUser();

                userData.userId = uid;
                // Replaces the saved user data with an object holding only the new uid;
                // USR_DATA_LOAD then fetches that account's full data.
                UserParameter.Instance.UserData = userData;
                state = State.USR_DATA_LOAD;

                SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
                is_connect = false;
                err_result = null;
            });
        
    }


    /* ユーザＩＤ/パスワードサーバー登録 */
    void RegistTakeOverInfo(string userId, string  password)
    {
        is_connect = true;
        err_result = null;


        // エラー時
        SE.NetClient.ServerControl.Instance.SetErrorCallBack(delegate (DataBase.DB_Result res)
        {

            if (res == null)
            {
                Debug.Log(this.ToString() + " : rc-1");

                state = State.USR_ID;
                ExecStatus = 0;


                err_result = new DataBase.DB_Result();
                err_result.rc = -1;
            }
            else
            {
                Debug.Log(this.ToString() + " : rc" + res.rc.ToString() + " " + res.err);
                // Both branches do the same thing: return to input with ExecStatus 0 so the user
                // can retry.
                if (res.rc != 6)
                {
                    state = State.USR_ID;
                    ExecStatus = 0;
                }
                else
                {
                    //指定ID使用済み
                    state = State.USR_ID;
                    ExecStatus = 0;
                }
                err_result = res;
            }

            SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
            is_connect = false;

        });



        ServerControl.Instance.RegistTakeOverInfo(userId,password, null, delegate(string jsonStr)
            {
                Debug.Log("jsonStrGetItem" + jsonStr);
                take_over_res = Json.Deserialize<DataBase.DB_Result>(jsonStr);
                //成功
                state = State.USR_ID_OUT;
                nextState = State.SCENE_END;

                DataBase.TakeOver_Res transeData = Json.Deserialize<DataBase.TakeOver_Res>(jsonStr);
                OtherParam param = UserParameter.Instance.GetOtherParameter();
                // The reply's udata becomes serializeUserId, which UsrIdEndWin.Initialize later
                // displays.
                param.serializeUserId = transeData.udata;
                UserParameter.Instance.SetOtherParameter(param);
                SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
                is_connect = false;
                err_result = null;

            });

    }

}
