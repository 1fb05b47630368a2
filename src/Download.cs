/*
 * Shows a window that asks whether to install voice data, then runs the download, shows its
 * progress, reports when it is done and closes itself. Update moves a single State one step each
 * frame: a scale-in animation, an idle wait, two loading phases with a percentage readout, a
 * completion popup, a scale-out and finally SCENE_END. Only the two button handlers take the
 * window out of the idle wait, and both ignore clicks in any other state. Callers create the
 * window with makeDownloadWin and poll IsActiveAndEnabled until it returns false.
 */
using UnityEngine;
using UnityEngine.UI;

public class Download : MonoBehaviour
{
	// 移動時間
	public const int MOVE_TIME = 10;

	// オブジェクト
	public const int DOWNLOAD_MINE = 0;     //  自分
	public const int DOWNLOAD_TITLE = 1;    //  タイトルテキスト
	public const int DOWNLOAD_TEXT = 2;     //  テキスト
	public const int DOWNLOAD_BUTTON = 3;	//	実行ボタン
	public const int CANCEL_BUTTON = 4;     //  キャンセルボタン
	public const int DOWNLOAD_MAX = 5;      //  最大オブジェクト数

	/// <summary>
	/// Current step of the window; Initialize sets it to DOWNLOAD_IN, and after that it changes
	/// only through Update and the button handlers.
	/// </summary>
	private State state;

	// オブジェクト
	public GameObject[] downloadObj;

	/// <summary>
	/// One tween helper serves both the opening and the closing animation, so only one of them runs
	/// at a time.
	/// </summary>
	private SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();

	private PopupWindow popupObject;

	/// <summary>
	/// Counts frames during the second loading phase to drive the 90–100% readout.
	/// </summary>
	private int loadCnt = 0;

	//状態
	public enum State
	{
		NONE = 0,

		DOWNLOAD_IN,
		DOWNLOAD_IN_WAIT,

		DOWNLOAD,

		DOWNLOAD_OUT,
		DOWNLOAD_OUT_WAIT,

		DOWNLOAD_EXEC,
		DOWNLOAD_EXEC_WAIT,
		DOWNLOAD_EXEC_WAIT2,

		DOWNLOAD_FIN,
		DOWNLOAD_FIN_WAIT,
		
		SCENE_END,
	};

	//自分のインスタンスを作りたい場合に呼び出して
	public static Download makeDownloadWin(Transform t_parent)
	{
		// The prefab at this Resources path must carry a Download component, because GetComponent
		// below reads it.
		GameObject obj = Resources.Load("Prefab/Download") as GameObject;
		GameObject new_obj = Instantiate(obj) as GameObject;

		Download inst = new_obj.GetComponent<Download>();

		// ゲームオブジェクトを親につなげる
		new_obj.transform.SetParent(t_parent, false);

		// インスタンスの初期化
		inst.Initialize();
		return inst;
	}
	void Start()
	{    }

	void Update()
	{
		switch (state)
		{
		case State.DOWNLOAD_IN:
			// Sets up a linear scale tween from 0 to 1 over MOVE_TIME steps and resets the
			// position; the wait state below advances it.
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(SE.Utility.MovePosition.MoveState.MoveLinier, downloadObj[DOWNLOAD_MINE], new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
			state = State.DOWNLOAD_IN_WAIT;
			break;

		case State.DOWNLOAD_IN_WAIT:
			// The tween is stepped only by CalcMoveValueGameObjectScale here, once per frame,
			// until IsMoveEnd reports that it has finished.
			if (unitMoveObject.IsMoveEnd() == true)
			{
				state = State.DOWNLOAD;
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;

		case State.DOWNLOAD:
			// 何もしない
			break;

		case State.DOWNLOAD_OUT:
			unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, downloadObj[DOWNLOAD_MINE], new Vector2(1.0f, 1.0f), new Vector2(0.0f, 0.0f), MOVE_TIME);
			state = State.DOWNLOAD_OUT_WAIT;
			break;

		case State.DOWNLOAD_OUT_WAIT:
			if (unitMoveObject.IsMoveEnd() == true)
			{
				state = State.SCENE_END;
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.DOWNLOAD_EXEC:
			// Starts loading and disables both buttons, so the user cannot start a second load or
			// cancel partway through.
			SE.NetClient.loadData.Instance.setLoadData();
			downloadObj[DOWNLOAD_TITLE].GetComponent<Text>().text = "ボイスインストール中･･･";
			downloadObj[DOWNLOAD_BUTTON].GetComponent<Button>().interactable = false;
			downloadObj[CANCEL_BUTTON].GetComponent<Button>().interactable = false;
			state = State.DOWNLOAD_EXEC_WAIT;
			break;
		case State.DOWNLOAD_EXEC_WAIT:
			// When IsLoadData returns false the first phase counts as finished: the all-loaded
			// flag is saved and the second phase starts.
			if (SE.NetClient.loadData.Instance.IsLoadData() == false)
			{
				//ここにききました登録処理
				SuspendParam suspend = UserParameter.Instance.GetSuspendParameter();
				suspend.loadDataAllFlag = true;
				UserParameter.Instance.SetSuspendParameter(suspend);
				downloadObj[DOWNLOAD_TEXT].GetComponent<Text>().text = "90%";
				// Starts the second load phase; loadCnt is reset so its readout begins again at
				// 90%.
				SE.NetClient.loadData.Instance.setVoiceData(true);
				loadCnt = 0;
				state = State.DOWNLOAD_EXEC_WAIT2;
			}
			else 
			{
				// Maps the first phase onto 0–90%. For example, 45 of 150 voices gives 45*90/150 =
				// 27, shown as "27%"; the multiplication comes before the division so integer
				// division does not lose the value.
				int num = SE.NetClient.loadData.Instance.alreadyLoadVoiceCount() * 90 / SE.NetClient.loadData.Instance.getAllVoiceCount();
				downloadObj[DOWNLOAD_TEXT].GetComponent<Text>().text = "" + num + "%";
			}
			break;
		case State.DOWNLOAD_EXEC_WAIT2:
			if (SE.NetClient.loadData.Instance.IsLoadData() == false)
			{
				state = State.DOWNLOAD_FIN;
			}
			else 
			{
				++loadCnt;
				// Adds 2% per frame on top of 90. For example, loadCnt 3 gives 96, and from
				// loadCnt 6 on (102) the value is held at 100 until loading ends.
				int num = 90+loadCnt*2;
				if(num > 100)
				{
					num = 100;
				}
				downloadObj[DOWNLOAD_TEXT].GetComponent<Text>().text = "" + num + "%";
			}
			break;
		case State.DOWNLOAD_FIN:
			// The completion popup is parented to the window itself, so it appears inside it.
			popupObject = PopupWindow.MakePopupWindow(downloadObj[DOWNLOAD_MINE].transform);
			popupObject.Initialize("ボイスインストール終了しました", PopupWindow.PopupType.OK, PopupWindow.PopupButtonType.Arrow, 0);
			state = State.DOWNLOAD_FIN_WAIT;
			break;
		case State.DOWNLOAD_FIN_WAIT:
			// Once the popup has closed, the window reuses the normal closing animation.
			if (popupObject.IsActiveAndEnabled() == false)
			{	state = State.DOWNLOAD_OUT;}
			break;
		default:
			break;
		}
		return;
	}

	// 初期化
	public void Initialize()
	{
		state = State.DOWNLOAD_IN;
		RectTransform rt = downloadObj[DOWNLOAD_MINE].GetComponent<RectTransform>();
		// Starts at scale zero, so nothing shows until the opening animation grows the window.
		rt.transform.localScale = new Vector2(0.0f, 0.0f);
		downloadObj[DOWNLOAD_TITLE].GetComponent<Text>().text = "ボイスインストールしますか？";
		downloadObj[DOWNLOAD_TEXT].GetComponent<Text>().text = string.Empty;
	}

	// 終了したかどうか
	public bool IsActiveAndEnabled()
	{
		// Only SCENE_END counts as finished; every earlier state, the loading states included,
		// reports the window as still active.
		if (state == State.SCENE_END)
		{
			return false;
		}

		return true;
	}

	// 戻るボタンが押されたら
	public void onBackButtonClick()
	{
		if (state == State.DOWNLOAD)
		{
			SoundManager.Instance.playSE(SoundManager.SE_CANCEL);
			state = State.DOWNLOAD_OUT;
		}
	}
	
	// OKボタンが押されたら
	public void onExecButtonClick()
	{
		if (state == State.DOWNLOAD)
		{
			SoundManager.Instance.playSE(SoundManager.SE_OK);
			state = State.DOWNLOAD_EXEC;
		}
	}
}
