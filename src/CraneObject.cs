/*
 * Drives one gacha button through a per-frame state machine. A press checks that the player can
 * pay in the gacha's currency and shows a selection bar; the bar's callbacks choose to draw,
 * cancel or view the rates. Drawing sends a request to the server, and its success callback stores
 * the drawn character ids, marks which are new and switches to the effect states. Update then
 * shows one result window per character, adds a duplicate popup where needed and slides the menus
 * back. Init must run first, because Update does nothing until the Image it fetches is enabled.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DataBase;
using SE.NetClient;

public class CraneObject : MonoBehaviour
{
	private int GachaNum = 1;	//ガチャするユニット数

	/// <summary>
	/// Frame count for the slide-back moves of the capture button and menu buttons after the
	/// results.
	/// </summary>
	public const int MENU_MOVE_TIME2 = 5;

	public enum GachaType
	{
		NORMAL,
		RARE
	}

	public enum State
	{
		NONE,
		GACHA_SELECT,
		GACHA_SELECT_WAIT,
		GACHA_EFFECT,
		GACHA_EFFECT_WAIT,
		GET_SERVENT_START,
		GET_SERVENT,
		GET_SERVENT_EXEC_START,
		GET_SERVENT_EXEC_WAIT,
		GET_SERVENT_EXEC,
		GET_SERVENT_WAIT0,
		GET_SERVENT_WAIT1,
		GET_SERVENT_WAIT2,
		GACHA_CONTENT,
		GACHA_CONTENT_WAIT,
		GET_SERVENT_END,
		GET_SERVENT_END_WAIT,
		GACHA_NOTICE_WAIT,
	}

	bool is_tap;
	Image img;
	Transform t_progress_parent;
	Transform t_progress_parent2;
	GameObject progress;
	ProgressBar p_mod;
	GetWindow gw;
	State state;
	GachaType g_type;
	int material_max;
	int material_type;
	/// <summary>
	/// Character ids of the last draw in server order. serventNewList holds 2 for a first-time
	/// character, 0 for one the player already owned and 1 for a repeat within the same draw; both
	/// arrays hold at most 20 entries.
	/// </summary>
	int[] serventIdList = new int[20];
	int[] serventNewList = new int[20];
	GameObject captureButtonObj;
	GameObject targetObj;
	UsrEntry usrEntry;
	int gachaId;
	int serventId;
	int playerId;
	MstGacha mstGacha;
	MstGacha mstGacha2;
	DB_Result purchase_gacha_res;
	UsrPlayer[] usrPlayer;
	MstCharacter mstChar;
	PopupWindow popupObject;
	/// <summary>
	/// countMax is the number of results in the last draw, and serventCount is the index of the one
	/// being shown.
	/// </summary>
	int countMax;
	int serventCount;
	/// <summary>
	/// Frames left in GACHA_EFFECT_WAIT, counted down once per Update.
	/// </summary>
	int gachaWaitTime;
	public GameObject fadeMask; // おおざっぱにマスク処理
	public GameObject fadeObj; // おおざっぱにマスク処理
	ExecuteAndRegisterGacha_Res gacha_item_res;
	SceneMain.GachaEffectType gachaAnmRare;
	Vector2 backupCaptureButton;	// 元に戻す用の値（ガチャバーの）
	Vector2[] BackupMenuPos = new Vector2[3];	// 元に戻す用の値 （ガチャボタンの）
	SE.Utility.MovePosition[] moveObject3 = new SE.Utility.MovePosition[3];
	SE.Utility.MovePosition moveObject2 = new SE.Utility.MovePosition();// スライドアウト用
	GameObject[] UnitMenuObj;	// ガチャボタンのオブジェ
	GameObject rootObj;			// ガチャボタンのオブジェ
	GameObject[] headderObj = new GameObject[2];
	bool scrollMenuDispFlag;

	GachaNotice noticeObj;

	//ダイアログ
	Dialog rate_dialog;

	/// <summary>
	/// is_connect stays true from GachaPlay until either server callback fires. err_result is set
	/// only by the error callback, with rc -1 when no result object arrived.
	/// </summary>
	bool is_connect;
	DB_Result err_result;


	/// <summary>
	/// True while any gacha flow is running; false only in State.NONE.
	/// </summary>
	public bool IsControl()
	{
		if (state == State.NONE)
			return false;
		return true;
	}

	public bool IsConnect()
	{
		return is_connect;
	}
	public DB_Result GetErrResult()
	{
		return err_result;
	}

	/// <summary>
	/// Lets the caller reset the request status after reading an error. It does not change state,
	/// which the error callback leaves at GET_SERVENT_EXEC_WAIT.
	/// </summary>
	public void ClearConnect()
	{
		is_connect = false;
		err_result = null;
	}

	void Start()
	{
	}

	void Update()
	{
		// The state machine advances only after Init has fetched the Image and while it is
		// enabled, so Disabled pauses the whole flow.
		if (img == null || !img.enabled)
			return;

		switch (state)
		{
			case State.GACHA_SELECT_WAIT:
				gachaBar.setScrollMenuDispFlag(scrollMenuDispFlag);
				break;

			case State.NONE:
				break;

			// GachaPlay is called once here; the state then waits until the server's success
			// callback moves it to GACHA_EFFECT.
			case State.GET_SERVENT_EXEC_START:
				GachaPlay();
				state = State.GET_SERVENT_EXEC_WAIT;
				break;

			case State.GET_SERVENT_EXEC_WAIT:
				break;

			// Index 1 selects the rare animation, and material_type 0 refreshes the material
			// display instead of the jewel one. If SceneMain is missing, the state is kept and
			// retried on the next frame.
			case State.GACHA_EFFECT:
				if (SceneMain.GetInstance() != null)
				{
					int a = 0;
					if (g_type == GachaType.RARE)
						a = 1;

					SceneMain.GetInstance().ChangeGachaAnimation(a, SceneMain.GachaAnimType.PLAY, gachaAnmRare);
					if (material_type == 0)
						SceneMain.GetInstance().rewriteMaterial();
					else
						SceneMain.GetInstance().rewriteJewel();


					state = State.GACHA_EFFECT_WAIT;
					// Holds the effect for 90 Update calls before the result windows open.
					gachaWaitTime = 90;
				}
				break;

			case State.GACHA_EFFECT_WAIT:
				gachaWaitTime--;
				if (gachaWaitTime <= 0)
				{
					if (SceneMain.GetInstance() != null)
					{
						int a = 0;
						if (g_type == GachaType.RARE)
							a = 1;

						SceneMain.GetInstance().ChangeGachaAnimation(a, SceneMain.GachaAnimType.WAIT, SceneMain.GachaEffectType.N_R);

						fadeMask.SetActive(true);
					}
					state = State.GET_SERVENT_EXEC;
				}
				break;

			// Opens the result window for the current index and marks it as new only when its flag
			// is 2.
			case State.GET_SERVENT_EXEC:
				bool flag = false;
				if (serventNewList[serventCount] == 2)
				{
					flag = true;
				}
				gw = GetWindow.MakeGetWindow(t_progress_parent2, serventIdList[serventCount], flag);
				gw.Open();

				state = State.GET_SERVENT_WAIT0;
				break;

			case State.GET_SERVENT_WAIT0:
				if (gw.IsClose())
				{
					// A new character moves straight to the next result, while flags 0 and 1 both
					// lead to the duplicate popup. The flow ends once serventCount reaches
					// countMax.
					if (serventNewList[serventCount] != 2)
					{
						state = State.GET_SERVENT_WAIT1;
					}
					else
					{
						serventCount++;
						if (countMax != serventCount)
						{
							state = State.GET_SERVENT_EXEC;
						}
						else
						{
							state = State.GET_SERVENT_END;
						}
					}
				}
				break;

			case State.GET_SERVENT_WAIT1:
				popupObject = PopupWindow.MakePopupWindow(t_progress_parent2);
				int point = 0;

				// The popup states how many keys replace the duplicate, by rarity: N 10, R 50, SR
				// 100, SSR 1000, LR 10000, and 0 for any other value.
				mstChar = Parameter.Instance.GetCharacter(serventIdList[serventCount]);
				if (mstChar.rarity == "N") point = 10;
				else if (mstChar.rarity == "R") point = 50;
				else if (mstChar.rarity == "SR") point = 100;
				else if (mstChar.rarity == "SSR") point = 1000;
				else if (mstChar.rarity == "LR") point = 10000;

				popupObject.Initialize(mstChar.name + "は、\n既に雇用済みです。\n代わりに成長のカギ" + point + "個を\n入手しました", 1, 4, 0);
				state = State.GET_SERVENT_WAIT2;
				break;

			case State.GET_SERVENT_WAIT2:
				if (popupObject.IsActiveAndEnabled() == false)
				{
					Destroy(popupObject.gameObject);
					serventCount++;
					if (countMax != serventCount)
					{
						state = State.GET_SERVENT_EXEC;
					}
					else
					{
						state = State.GET_SERVENT_END;
					}
				}
				break;

			case State.GET_SERVENT_END:

				// Slides the capture button and menu buttons 0 and 2 back to the positions saved
				// in Init and onButton.
				fadeMask.SetActive(false);

				moveObject2.SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					SE.Utility.MovePosition.MoveDirection.MoveXY,
					captureButtonObj, backupCaptureButton, MENU_MOVE_TIME2);

				moveObject3[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					SE.Utility.MovePosition.MoveDirection.MoveY,
					UnitMenuObj[0], BackupMenuPos[0], MENU_MOVE_TIME2);

				moveObject3[2].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier,
					SE.Utility.MovePosition.MoveDirection.MoveX,
					UnitMenuObj[2], BackupMenuPos[2], MENU_MOVE_TIME2);

				state = State.GET_SERVENT_END_WAIT;
				break;

			case State.GET_SERVENT_END_WAIT:
				// Only moveObject3[0] is polled for completion; until it ends, all three movers
				// are stepped once per frame.
				if (moveObject3[0].IsMoveEnd())
				{
					if (SceneMain.GetInstance() != null)
					{
						// Restores the main screen. It restarts the game, redraws the information
						// and menus, brings the scroll menu back only if it was shown when the
						// button was pressed, and shows the two header buttons.
						SceneMain.GetInstance().MainGameReStart();
						SceneMain.GetInstance().rewriteInformation();
						SceneMain.GetInstance().mainMenuDisp();
						if (scrollMenuDispFlag)
							SceneMain.GetInstance().scrollMenuIn();

						headderObj[0] = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_AD_BUTTON_OBJ);
						headderObj[1] = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_ROULETTE_BUTTON_OBJ);
						headderObj[0].GetComponent<RouletteButton>().DispIn();
						headderObj[1].GetComponent<RouletteButton>().DispIn();


					}

					state = State.NONE;
				}
				else
				{
					moveObject2.CalcMoveValueGameObject();
					moveObject3[0].CalcMoveValueGameObject();
					moveObject3[2].CalcMoveValueGameObject();
				}
				break;

			// Each tier rate is a pair of item rates over their total: items 1-2, 3-4, 5-6, 7-8
			// and 9-10 fill the N, R, SR, SSR and LR placeholders. For item rates
			// 40,30,15,5,4,3,2,1,0,0 the sum is 100, so rate[0] is 0.7 and rate[4] is 0.
			case State.GACHA_CONTENT:

				float[] rate = new float[5];
				float sum = 0;
				sum = mstGacha.item_id1_rate + mstGacha.item_id2_rate + mstGacha.item_id3_rate + mstGacha.item_id4_rate + mstGacha.item_id5_rate +
					  mstGacha.item_id6_rate + mstGacha.item_id7_rate + mstGacha.item_id8_rate + mstGacha.item_id9_rate + mstGacha.item_id10_rate;
				rate[0] = (mstGacha.item_id1_rate + mstGacha.item_id2_rate) / sum;
				rate[1] = (mstGacha.item_id3_rate + mstGacha.item_id4_rate) / sum;
				rate[2] = (mstGacha.item_id5_rate + mstGacha.item_id6_rate) / sum;
				rate[3] = (mstGacha.item_id7_rate + mstGacha.item_id8_rate) / sum;
				rate[4] = (mstGacha.item_id9_rate + mstGacha.item_id10_rate) / sum;

				// The dialog is built only once; entering again while it still exists only moves
				// to the wait state.
				if (rate_dialog == null)
				{
					rate_dialog = DialogController.CreateDialog();
					rate_dialog.SetPositiveButton("", RateDialogOkButton);

					string contentString = mstGacha.gacha_content;

					string[] str = { "<perN>", "<perR>", "<perSR>", "<perSSR>", "<perLR>" };
					for (int i = 0; i < str.Length; i++)
					{
						if (rate[i] != 0.0f)
						{
							// Formats the rate with one decimal and drops the last two characters,
							// so "70.0 %" becomes "70.0". A tier whose rate is zero is written as
							// -1.
							string s = rate[i].ToString("P1");
							s = s.Substring(0, s.Length - 2);
							contentString = contentString.Replace(str[i], s);
						}
						else
						{
							contentString = contentString.Replace(str[i], "-1");
						}
					}

					rate_dialog.SetTextOnScrollView(contentString);
					rate_dialog.Show();
				}
				state = State.GACHA_CONTENT_WAIT;

				break;

			case State.GACHA_CONTENT_WAIT:
				// Once the dialog is gone, the selection bar is rebuilt with the current GachaNum
				// and the player returns to the choice.
				if (rate_dialog == null || rate_dialog.GetState() == Dialog.State.DEATH)
				{
					rate_dialog = null;
					gachaBar.MakeGachaBar(t_progress_parent, UnitMenuObj, captureButtonObj, targetObj, backupCaptureButton, BackupMenuPos, material_type, material_max, GachaNum, gachaExec, gachaCancel, gachaContent);
					state = State.GACHA_SELECT_WAIT;
				}
				break;

			case State.GACHA_NOTICE_WAIT:
				// Runs after a not-enough-currency notice finishes its animation; the restore
				// matches the one in GET_SERVENT_END_WAIT.
				if (noticeObj.IsActiveAndEnabled() == false)
				{
					Destroy(noticeObj.gameObject);

					if (SceneMain.GetInstance() != null)
					{
						SceneMain.GetInstance().MainGameReStart();
						SceneMain.GetInstance().rewriteInformation();
						SceneMain.GetInstance().mainMenuDisp();

						if(scrollMenuDispFlag)
							SceneMain.GetInstance().scrollMenuIn();

						headderObj[0] = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_AD_BUTTON_OBJ);
						headderObj[1] = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_ROULETTE_BUTTON_OBJ);
						headderObj[0].GetComponent<RouletteButton>().DispIn();
						headderObj[1].GetComponent<RouletteButton>().DispIn();
					}

					state = State.NONE;
				}
				break;
		}
	}


	/// <summary>
	/// レートダイアログで『OK』ボタンを押した際の処理。
	/// </summary>
	public void RateDialogOkButton()
	{
		// Closes the dialog only while it is showing; GACHA_CONTENT_WAIT watches for its DEATH
		// state.
		if (rate_dialog != null && rate_dialog.GetState() == Dialog.State.SHOW)
		{
			rate_dialog.Close();
		}
	}



	/// <summary>
	/// Stores the master data and scene objects. The cost amount and currency type come from
	/// mst_gacha, and the capture button's anchored position is saved so GET_SERVENT_END can slide
	/// it back.
	/// </summary>
	public void Init(GachaType type, MstGacha mst_gacha,MstGacha mst_gacha2, Transform i_t_progress_parent, Transform i_t_progress_parent2, GameObject[] unit_menu_obj, GameObject capture_button_obj, GameObject target_obj, int gacha_id, GameObject popup_obj, GameObject root_obj)
	{
		img = GetComponent<Image>();
		is_tap = false;
		g_type = type;
		mstGacha = mst_gacha;
		mstGacha2 = mst_gacha2;
		material_max = mstGacha.spend_amount;
		material_type = mstGacha.cost_type;
		t_progress_parent = i_t_progress_parent;
		t_progress_parent2 = i_t_progress_parent2;
		captureButtonObj = capture_button_obj;
		targetObj = target_obj;

		UnitMenuObj = unit_menu_obj;

		gachaId = gacha_id;
		rootObj = root_obj;

		// 元に戻す用の座標値
		{
			var CB = captureButtonObj.GetComponent<RectTransform>();
			backupCaptureButton = new Vector2(CB.anchoredPosition.x, CB.anchoredPosition.y);
		}

		GachaNum = 1;	//ガチャするユニット数

	}

	public void Enabled()
	{
		if (img != null) img.enabled = true;
	}

	public void Disabled()
	{
		if (img != null) img.enabled = false;
	}

	public void onButton()
	{
		if (state == State.NONE)
		{
			SoundManager.Instance.playSE(SoundDefine.SE_OK);
			// ガチャ移動用の処理
			if (SceneMain.GetInstance() != null)
			{
				SceneMain.GetInstance().MainGameStop();
			}
			//内部のガチャする数の初期化
			//ガチャ数の処理（*10回数用のガチャ！！
			GachaNum = 1;	//ガチャするユニット数
			{
				// 元に戻す用の座標値
				RectTransform R;
				// Saves the three menu buttons' anchored positions and makes fresh movers for the
				// slide-back at the end of the flow.
				for (int c = 0; c < 3; c++)
				{
					R = UnitMenuObj[c].GetComponent<RectTransform>();
					BackupMenuPos[c].x = R.anchoredPosition.x;
					BackupMenuPos[c].y = R.anchoredPosition.y;
				}
			}
			// インスタンスの作成
			for (int c= 0; c < 3; ++c)
			{
				moveObject3[c] = new SE.Utility.MovePosition();
			}
			scrollMenuDispFlag = SceneMain.GetInstance().IsScrollMenuDisp();
			usrEntry = UserParameter.Instance.GetEntry();

			// At tutorial step 9 with a second gacha record, the finger guides under rootObj are
			// released. The bar is then built with cost type 0 and amount 0, which skips the
			// currency check.
			if(usrEntry.tutorial_id == 9 && mstGacha2 != null)
			{
				FingerObj fo;
				foreach (Transform ch in rootObj.transform)
				{
					fo = ch.GetComponent<FingerObj>();
					if (fo != null) fo.Release();
				}
				var go = gachaBar.MakeGachaBar(t_progress_parent, UnitMenuObj, captureButtonObj, targetObj, backupCaptureButton, BackupMenuPos, 0, 0, 1, gachaExec, gachaCancel, gachaContent);
				go.GetComponent<gachaBar>().setFadeObj(fadeObj);
			}
			else
			{
				//お金の判定
				if (material_type == 0)
				{
					// A negative comparison means the player cannot pay material_max. A notice is
					// shown instead of the bar (mode 0 for material, 1 for jewel), and the flow
					// waits for it to end.
					if (UserParameter.Instance.compMaterial(usrEntry, material_max) < 0)
					{
						// 成長のカケラが足りないよー
						noticeObj = GachaNotice.makeGachaNoticeObj(t_progress_parent, 0);
						state = State.GACHA_NOTICE_WAIT;
						return;
					}
				}
				else
				{
					if (UserParameter.Instance.compJewel(usrEntry, material_max) < 0)
					{
						noticeObj = GachaNotice.makeGachaNoticeObj(t_progress_parent, 1);
						state = State.GACHA_NOTICE_WAIT;
						// リズムゲージが足らんよー
						return;
					}
				}
				// 決定ボタン、戻る、確率ボタンを作る
				gachaBar.MakeGachaBar(t_progress_parent, UnitMenuObj, captureButtonObj, targetObj, backupCaptureButton, BackupMenuPos, material_type, material_max, GachaNum, gachaExec, gachaCancel, gachaContent);
			}
				// Both bar paths wait here for one of the three callbacks.
				state = State.GACHA_SELECT_WAIT;
		}
	}

	/// <summary>
	/// These are the bar's callbacks. Each one stores the count the bar reports and sets the next
	/// state; cancel also restarts the main game.
	/// </summary>
	private void gachaExec(int Num)	// ガチャの決定
	{
		state = State.GET_SERVENT_EXEC_START;
		GachaNum = Num;
	}

	private void gachaCancel(int Num)	// ガチャのキャンセル
	{
		state = State.NONE;
		GachaNum = Num;
		if (SceneMain.GetInstance() != null)
		{

			SceneMain.GetInstance().MainGameReStart();

		}
	}

	private void gachaContent(int Num)	// ガチャの確率ボタン
	{
		state = State.GACHA_CONTENT;
		GachaNum = Num;
	}

	/// <summary>
	/// Builds a progress bar sized by material_max on the first press. TapUp hides it with Out and
	/// drops the references, so the next press builds a new one.
	/// </summary>
	public void TapDown()
	{
		if (!is_tap)
		{
			is_tap = true;
		}
		if (progress == null)
		{
			progress = ProgressBar.MakeProgressBar(t_progress_parent, material_max);
			p_mod = progress.GetComponent<ProgressBar>();
			p_mod.In();
		}
	}

	public void TapUp()
	{
		if (is_tap)
		{
			is_tap = false;
		}

		if (progress != null)
		{
			if (p_mod.GetState() != ProgressBar.State.WORKING || p_mod.GetState() != ProgressBar.State.FRAME_OUT)
			{
				p_mod.Out();
				progress = null;
				p_mod = null;
			}
		}
	}

	/// <summary>
	/// Sets is_connect and installs an error callback that records the failure and leaves the state
	/// at GET_SERVENT_EXEC_WAIT.
	/// </summary>
	private void GachaPlay()
	{
		is_connect = true;
		err_result = null;

		// エラー処理用の設定
		ServerControl.Instance.SetErrorCallBack(delegate (DB_Result res)
		{
			if (res == null)
			{
				Debug.Log("" + this + " : rc-1");
				state = State.GET_SERVENT_EXEC_WAIT;
				err_result = new DB_Result();
				err_result.rc = -1;
			}
			else
			{
				Debug.Log("" + this + " : rc" + res.rc + " " + res.err);
				state = State.GET_SERVENT_EXEC_WAIT;

				err_result = res;
			}
			is_connect = false;
		});

		int gachaId2 = gachaId;
		usrEntry = UserParameter.Instance.GetEntry();
		float spend_jewel;
		float spend_material;
		// A count of 11 is priced as 10. With material_max 300, the cost is 3000 for both 10 and
		// 11 draws.
		int gachaNum2 = GachaNum;
		if (GachaNum == 11)
			gachaNum2 = 10;

		if (material_type == 0)// 消費材料　０が素材、１が宝石
		{
			spend_material = material_max * gachaNum2;
			spend_jewel = 0;
		}
		else
		{
			// For cost type 1, the first amount is what game_jewel can cover and the rest goes
			// into spend_jewel. A cost of 3000 with 1200 held gives 1200 and 1800.
			if (usrEntry.game_jewel >= material_max * gachaNum2)
			{
				spend_material = material_max * gachaNum2;
				spend_jewel = 0;
			}
			else
			{
				spend_material = usrEntry.game_jewel;
				spend_jewel = material_max * gachaNum2 - usrEntry.game_jewel;
			}
		}

		int tutorialId = usrEntry.tutorial_id;
		// At tutorial step 9, the request uses fixed tutorial values and spends nothing.
		if (usrEntry.tutorial_id == 9)		// チュートリアス
		{
			tutorialId = 11;
			gachaId2 = 100001;
			spend_jewel = 0;
			spend_material = 0;
		}
		// The draw count sent is GachaNum itself, not the priced count.
		ServerControl.Instance.ExecuteAndRegisterGacha(
			gachaId2,
			GachaNum, (int)spend_jewel, (int)spend_material,
			UserParameter.Instance.addMaterial, tutorialId, null, delegate (string jsonStr)
			{
				Debug.Log("gacha success!!");
				purchase_gacha_res = SE.Utility.Json.Deserialize<DB_Result>(jsonStr);
				gacha_item_res = SE.Utility.Json.Deserialize<ExecuteAndRegisterGacha_Res>(jsonStr);
				UsrPlayer[] usrPlayerList = UserParameter.Instance.GetPlayerAll();
				countMax = 0;
				gachaAnmRare = SceneMain.GachaEffectType.N_R;
				for (int cou = 0; cou < gacha_item_res.gacha_item.GetLength(0); ++cou)
				{
					gacha_item gachaItem = gacha_item_res.gacha_item[cou];
					serventIdList[countMax] = gachaItem.item_id;
					serventNewList[countMax] = 2;
					// Ownership is checked against the player list read before this response is
					// applied.
					if (Array.FindIndex(usrPlayerList, delegate (UsrPlayer usrPlayer)
					{
						return usrPlayer.character_id == gachaItem.item_id;
					} ) != -1)
					{
						serventNewList[countMax] = 0;
					}
					else
					{
						// cou always equals countMax here, so this compares the current id with
						// earlier ids of the same draw.
						if (cou != 0)
						{
							for (int count2 = 0; count2 < cou; count2++)
							{
								if (serventIdList[cou] == serventIdList[count2])
								{
									serventNewList[countMax] = 1;
									break;
								}
							}
						}
					}

					mstChar = Parameter.Instance.GetCharacter(gachaItem.item_id);
					// The effect only climbs: SR lifts N_R to SR, and SSR or LR sets SSR_LG, so
					// the rarest item decides the animation.
					if(mstChar.rarity == "SR")
					{
						if (gachaAnmRare == SceneMain.GachaEffectType.N_R)
							gachaAnmRare = SceneMain.GachaEffectType.SR;
					}
					else if (mstChar.rarity == "SSR" || mstChar.rarity == "LR") 
					{
						gachaAnmRare = SceneMain.GachaEffectType.SSR_LG;
					}

					countMax++;
				}
				if (countMax == 0)
				{
					Debug.Log("error");
				}
				serventCount = 0;
				// Uses the entry returned by the server when there is one; otherwise it keeps the
				// local entry.
				if (gacha_item_res.usr_entry != null)
				{
					usrEntry = gacha_item_res.usr_entry[0];
				}
				else
				{
					usrEntry = UserParameter.Instance.GetEntry();
				}
				usrPlayer = gacha_item_res.char_list;
				if ((usrPlayer != null) && (usrPlayer.GetLength(0) != 0))
				{
					UserParameter.Instance.SetAndUpdatePlayer(usrPlayer);
				}
				// エラー回避処理
				UsrCollection[] collection_list = gacha_item_res.collection_list;
				if ((collection_list != null) && (collection_list.GetLength(0) != 0))
				{
					UserParameter.Instance.SetCollection(collection_list);
				}
				// Clears addMaterial after it was sent with this request.
				UserParameter.Instance.addMaterial = 0;
				UserParameter.Instance.SetEntry(usrEntry);
				// チュートリアルガチャ！！
				if (usrEntry.tutorial_id == 11)		// チュートリアス
				{
					usrEntry.tutorial_id = 11;					// チュートリアスが終了！！
					if (SceneMain.GetInstance() != null)
					{
						SceneMain.GetInstance().reloadUsrEntry();
					}

				}
				Debug.Log("gacha save!!");
				// GACHA_EFFECT starts the animation on the next Update, and the error callback is
				// then removed.
				state = State.GACHA_EFFECT;
				SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
				is_connect = false;
				err_result = null;
			}
		);
	}
}
