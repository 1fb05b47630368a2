/*
 * Shows the player's BP as a row of gauge icons with a recovery countdown, and runs a
 * recovery-item use through a small state machine. makeBPWin instantiates the prefab and calls
 * Initialize, which fills rootObj, the callback and the first timer display that Update later
 * relies on. Each frame Update applies recovery through TemotteRecovery, redraws the icons when bp
 * changes, refreshes the timer and then advances the state. The server request in
 * UseItemBPRecovery reports back through is_connect and err_result; callers poll these with
 * IsConnect and GetErrResult and reset them with ClearConnect.
 */
using UnityEngine;
using UnityEngine.UI;

public class BPWin : MonoBehaviour {
	public const int MOVE_TIME				= 10;

	public const int		BPWIN_MINE			= 0;
	public const int		BPWIN_BP1			= 1;
	/// <summary>
	/// Index 0 is the own slot, followed by a pair of objects (filled, empty) for each of up to 5
	/// points, so 1 + 5*2 = 11; point ii uses indexes 1+2*ii and 2+2*ii.
	/// </summary>
	public const int		BPWIN_MAX			= BPWIN_BP1 + 5 * 2;

	public const int		BPWIN_TIMER_MINE	= 0;
	public const int		BPWIN_TIMER_TEXT	= 1;

	public enum State
	{
		NONE = 0,
		BPWIN,
		BPRECOVERY,			// リカバリ処理選択
		BPRECOVERY_WAIT,	// リカバリ処理選択待ち
		BPRECOVERY_EXEC,	// リカバリ処理
		BPRECOVERY_EXEC_WAIT,	// リカバリ処理待ち
		SCENE_END
	};

	State						state;

	public GameObject[]			bpWinObj;
	public GameObject[]			bpWinBaseObj;
	public GameObject[]			bpWinTimerObj;
	public GameObject 			bpWinRecoveryObj;

	GameObject rootObj;
	PopupWindow	popupObject;

	public delegate void ButtonClick();
	ButtonClick BC;
	int	execStatus;

	DataBase.UsrEntry		usrEntry;

	public DataBase.DB_Result		purchase_item_res;

	/// <summary>
	/// Update compares this with the current bp so the icons are rebuilt only when bp changes.
	/// </summary>
	int						lastBp;			//AP回復のタイマー表示のつくり直し

	bool					is_connect	= false;		// 通信中フラグ
	/// <summary>
	/// While this is non-null, Update returns at once, so both the display and the state stay
	/// frozen until ClearConnect clears it.
	/// </summary>
	DataBase.DB_Result		err_result	= null;			// 通信エラー受信バッファ

	public bool IsConnect()
	{
		return	is_connect;
	}

	public DataBase.DB_Result GetErrResult()
	{
		return	err_result;
	}

	public void ClearConnect()
	{
		is_connect	= false;		// 通信中フラグ
		err_result	= null;			// 通信エラー受信バッファ
	}

	//位置調整
	public static BPWin makeBPWin(GameObject root_obj, Transform t_parent, DataBase.UsrEntry usr_entry, ButtonClick bc)
	{
		GameObject		obj_win_base = Resources.Load("Prefab/BPWin") as GameObject;
		GameObject		oj = GameObject.Instantiate(obj_win_base) as GameObject;
		BPWin			bp_win = oj.GetComponent<BPWin>();
		// Passing false keeps the prefab's local layout values instead of keeping its world
		// position.
		oj.transform.SetParent(t_parent, false);
		bp_win.Initialize(root_obj, usr_entry, bc);
		return	bp_win;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		if(err_result != null)
		{
			return;
		}

		SE.Utility.TemotteRecovery.BPRecovery();

		// The entry is read again each frame because the recovery call just above may have raised
		// bp.
		usrEntry = UserParameter.Instance.GetEntry();

		//APが変更された
		if(usrEntry.bp != lastBp)
		{
			rewriteBP(usrEntry);
			lastBp = usrEntry.bp;
		}

		//回復タイマー
		if(usrEntry.bp >= usrEntry.bp_max) {
			//スタミナが満タンかつタイマ－を動かしていない
			bpWinTimerObj[BPWIN_TIMER_MINE].SetActive(false);
			bpWinRecoveryObj.SetActive(false);
		}else{
			//スタミナ回復タイマー
			//スタミナ回復
			int baseTime = SE.Utility.TemotteRecovery.getBPRecoveryTime(usrEntry);
			// A negative recovery time hides both the timer and the recovery button.
			if(baseTime >= 0) {
				//削る
				bpWinTimerObj[BPWIN_TIMER_MINE].SetActive(true);
				// The seconds are split into minutes and seconds; for example, 125 shows "回復
				// 02:05" (125/60 = 2, 125%60 = 5).
				bpWinTimerObj[BPWIN_TIMER_TEXT].GetComponent<Text>().text = string.Format("回復 {0:00}:{1:00}",baseTime/60,baseTime%60);

				DataBase.UsrItem	usr_item = UserParameter.Instance.GetItemId( Define.ITEM_ID_AP_RECOVERY );
			}else{
				bpWinTimerObj[BPWIN_TIMER_MINE].SetActive(false);
				bpWinRecoveryObj.SetActive(false);
			}
		}

		switch(state)
		{
		case State.BPWIN :
			break;
		case State.BPRECOVERY :
			// execStatus is reset to 0 so that closing the popup without a confirmation from
			// useItem returns to BPWIN.
			popupObject = PopupWindow.MakePopupWindow(rootObj.transform);
			popupObject.Initialize("AP回復薬を使用しますか？", 1, 2, 0, useItem, null);
			execStatus = 0;
			state = State.BPRECOVERY_WAIT;
			break;
		case State.BPRECOVERY_WAIT :
			// Waits for the popup to deactivate, then destroys it; a nonzero execStatus means
			// useItem accepted the request.
			if(popupObject.IsActiveAndEnabled() == false)
			{
				Destroy(popupObject.gameObject);
				if(execStatus == 0)
				{
					state = State.BPWIN;
				}
				else
				{
					state = State.BPRECOVERY_EXEC;
				}
			}
			break;
		case State.BPRECOVERY_EXEC:
			// The state moves on before the request is sent, so the request goes out once. Success
			// sets BPWIN. An error sets BPRECOVERY_EXEC again, and after ClearConnect the next
			// Update resends the request.
			state = State.BPRECOVERY_EXEC_WAIT;
			UseItemBPRecovery();
			break;
		default :
			break;
		}

	}

	public void Initialize(GameObject root_obj, DataBase.UsrEntry usr_entry, ButtonClick bc)
	{
		BC			= bc;
		rootObj		= root_obj;

		if(usr_entry.bp >= usr_entry.bp_max) {
			//スタミナが満タンかつタイマ－を動かしていない
			bpWinTimerObj[BPWIN_TIMER_MINE].SetActive(false);
			bpWinRecoveryObj.SetActive(false);
		}else{
			//スタミナ回復タイマー
			//スタミナ回復
			int baseTime = SE.Utility.TemotteRecovery.getBPRecoveryTime(usr_entry);
			bpWinTimerObj[BPWIN_TIMER_MINE].SetActive(true);
			bpWinTimerObj[BPWIN_TIMER_TEXT].GetComponent<Text>().text = string.Format("回復 {0:00}:{1:00}",baseTime/60,baseTime%60);

			DataBase.UsrItem	usr_item = UserParameter.Instance.GetItemId( Define.ITEM_ID_AP_RECOVERY );
			int					item_num = 0;
			// A missing item record counts as zero items.
			if(usr_item != null)
			{
				item_num = usr_item.item_num;
			}
			/* ＡＰ回復アイテムを使用するかどうかの判定 */
			if(item_num != 0)
			{
				bpWinRecoveryObj.SetActive(true);
			}else{
				bpWinRecoveryObj.SetActive(false);
			}
			bpWinRecoveryObj.SetActive(false);
		}

		usrEntry	= usr_entry;
		// onButtonClick forwards clicks only in this state.
		state = State.BPWIN;
	}

	/// <summary>
	/// Lays out bp_max base icons at x = -45 + 23*ii, y = -28, and shows the filled icon of each
	/// point below bp and the empty one otherwise; with bp 3 and bp_max 5, points 0-2 are filled
	/// and 3-4 are empty. The arrays need at least bp_max base icons and 1 + 2*bp_max gauge
	/// objects.
	/// </summary>
	public void rewriteBP(DataBase.UsrEntry usr_entry)
	{
		usrEntry = usr_entry;

		int		pos_x = -45;
		int		dh_x  = 23;
		for(int ii=0 ; ii<usrEntry.bp_max ; ii++)
		{
			bpWinBaseObj[ii].GetComponent<RectTransform>().anchoredPosition = new Vector2(pos_x + ii * dh_x, -28);
			bpWinBaseObj[ii].SetActive(true);
			if(ii < usrEntry.bp)
			{
				bpWinObj[BPWIN_BP1+ii*2  ].SetActive(true);
				bpWinObj[BPWIN_BP1+ii*2+1].SetActive(false);
			}else{
				bpWinObj[BPWIN_BP1+ii*2  ].SetActive(false);
				bpWinObj[BPWIN_BP1+ii*2+1].SetActive(true);
			}
		}
		lastBp = usr_entry.bp;
	}

	public void onButtonClick()
	{
		// Clicks are ignored while the popup or the request is in progress.
		if(state == State.BPWIN)
		{
			if(BC != null)
			{
				BC();
			}
		}
	}

	public void onRecoveryButtonClick()
	{
	}

	void useItem(int ExecStatus)
	{
		// This is the popup's callback. At full bp, execStatus stays 0, so the wait state returns
		// to BPWIN without using the item.
		DataBase.UsrEntry		usr_entry	= UserParameter.Instance.GetEntry();
		//AP回復が100%ならエラー処理を入れるかどうか検討
		if(usr_entry.bp != usr_entry.bp_max){
			execStatus = ExecStatus;
		}
	}

	//回復薬を使用する
	void UseItemBPRecovery()
	{
		// Marks a request in flight and clears any earlier error before registering the callbacks.
		is_connect	= true;
		err_result	= null;

		SE.NetClient.ServerControl.Instance.SetErrorCallBack((DataBase.DB_Result res) => {
			// A null response is recorded as rc -1, so GetErrResult always returns an object after
			// a failure; the handler then unregisters itself.
			if(res == null){
				Debug.Log(this.ToString() + " : rc-1");
				state				= State.BPRECOVERY_EXEC;
				err_result			= new DataBase.DB_Result();
				err_result.rc		= -1;
			}else{
				Debug.Log(this.ToString() + " : rc" + res.rc.ToString() + " " + res.err);
				state				= State.BPRECOVERY_EXEC;
				err_result			= res;
			}
			SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
			is_connect	= false;
		});

		SE.NetClient.ServerControl.Instance.useItem(Define.ITEM_ID_AP_RECOVERY, -1, 1, null, (string jsonStr) => {
			Debug.Log("jsonStrGetItem" + jsonStr);
			// The same JSON is parsed twice: once as a DB_Result kept in purchase_item_res, and
			// once as useItem_Res for the item list and the new bp.
			purchase_item_res	= SE.Utility.Json.Deserialize<DataBase.DB_Result>(jsonStr);
			Debug.Log("buy success!!");
			DataBase.useItem_Res			get_item_res = SE.Utility.Json.Deserialize<DataBase.useItem_Res>(jsonStr);

			if(get_item_res.item_list != null)
			{
				if(get_item_res.item_list.GetLength(0) != 0)
				{
					// The item list is replaced only when the response holds at least one item.
					UserParameter.Instance.SetItem(get_item_res.item_list);
				}
			}

			if(get_item_res.usr_entry != null)
			{
				usrEntry					= UserParameter.Instance.GetEntry();
				// Only bp is copied from the response into the entry taken from UserParameter.
				usrEntry.bp					= get_item_res.usr_entry.bp;
			}

			state					= State.BPWIN;

			SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
			is_connect				= false;
			err_result				= null;
		});
	}
}
