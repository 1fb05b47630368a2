/*
 * Runs the continue-or-give-up dialog as a per-frame state machine driven from Update, with a
 * jewel-shop detour. The button handlers and popup callbacks only set `state`, `nextState` or a
 * status field, and Update acts on them on later frames. Continuing sends a SetContinue request
 * through ServerControl and waits for either its success callback or its error callback. A failed
 * request sets `err_result`, which freezes Update until the owner calls ClearConnect; the
 * still-set CONTINUE_OUT state then resends the request. On closing, the window reports
 * `execStatus` to the callback (0 continue, 1 give up) and destroys itself.
 */
using UnityEngine;
using SE.NetClient;
using UnityEngine.UI;

public class ContinueWin : MonoBehaviour {
	/// <summary>
	/// Length of the scale-in and scale-out animations, handed to MovePosition as its duration
	/// argument.
	/// </summary>
	private const int MOVE_TIME = 10;

	/// <summary>
	/// Indexes into the inspector-filled `subObj` array: the window body, the jewel-count holder,
	/// and the OK and Cancel buttons.
	/// </summary>
	private const int SUB_OBJ_MINE = 0;
	private const int SUB_OBJ_NUM = 1;
	private const int SUB_OBJ_OK_BUTTON = 2;
	private const int SUB_OBJ_CANCEL_BUTTON = 3;

	public enum State {
		NONE,
		CONTINUE,               // 続けるか聞いてます

		CONTINUE_IN,
		CONTINUE_IN_WAIT,
		CONTINUE_OUT,
		CONTINUE_OUT_BEFORE_WAIT,
		CONTINUE_OUT_WAIT,
		CONTINUE_OUT2,

		GIVEUP_CONFIRM,
		GIVEUP_CONFIRM_WAIT,

		JEWEL_SHOP_IN,
		JEWEL_SHOP_IN_WAIT_BEFORE,

		JEWEL_SHOP_IN_WAIT,
		JEWEL_SHOP,
		JEWEL_SHOP_OUT,
		JEWEL_SHOP_OUT_WAIT,

		JEWEL_SHOP_BUY_BEFORE,
		JEWEL_SHOP_BUY_BEFORE_WAIT,

		JEWEL_SHOP_BUY,
		JEWEL_SHOP_BUY_WAIT,

		JEWEL_SHOP_SITE,
		JEWEL_SHOP_SITE_WAIT,

		END
	}

	/// <summary>
	/// `nextState` is reused. The Ok and Cancel handlers set it to END as the close target, and
	/// jewelShopConfirm sets it to the state after the purchase popup. Each use assigns it before
	/// it is read.
	/// </summary>
	State state;
	State nextState;
	State beforeStateContinueOnly;

	private SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();
	private GameObject rootObj;
	public GameObject[] subObj;
	private GameObject configMask;

	/// <summary>
	/// 0 means continue was chosen and 1 means give up; this is what the close callback receives.
	/// </summary>
	private int execStatus;
	private int BuyShopId;
	private DataBase.MstSocialMoneyShop jewelShopData;
	private DataBase.MstSocialMoneyShop[] mstSocialMoneyShop;
	private JewelShop jewelShopObject;
	private GameObject shopGameObject;

	private PopupWindow popupObject;

	private DataBase.DB_Result purchase_shop_res;
	private DataBase.PurchaseChargingMoney_Res purchase_charge_res;
	private DataBase.DB_Result purchase_setContinue_res;
	private DataBase.SetContinue_Res setContinueRes;

	public delegate void callBack(int execStatus);
	private callBack CB;

	private DataBase.UsrEntry usrEntry;
	private GameObject prefab_font_resource;
	private FontManager FMobject;
	private HeaderPanel hp_mod;
	private ResultMsg resultMsg;

	private int confirmStatus;

	/// <summary>
	/// Static, so every window shares one help object, and each makeContinueWin call replaces it.
	/// CONTINUE_OUT2 closes whichever was made last.
	/// </summary>
	private static ContinueHelp continueHelp;

	private bool is_connect;
	private DataBase.DB_Result err_result;

	public bool IsConnect()
	{
		return is_connect;
	}

	public DataBase.DB_Result GetErrResult()
	{
		return err_result;
	}

	public void ClearConnect()
	{
		is_connect = false;
		err_result = null;
	}

	/// <summary>
	/// Loads and instantiates the prefab and creates the shared help part. It parents the window
	/// without keeping world position, then runs Initialize, which sets the first state
	/// (CONTINUE_IN).
	/// </summary>
	public static ContinueWin makeContinueWin(Transform t_parent,GameObject config_mask,GameObject rootObj, HeaderPanel hp_mod, GameObject shopGameObject, ResultMsg result_msg, callBack execCallBack) {
		const string PREFAB_PATH = "Prefab/ContinueWin";
		GameObject loadObj = (GameObject)Resources.Load(PREFAB_PATH);
		GameObject makeObj = GameObject.Instantiate(loadObj);
		ContinueWin makePlayer = makeObj.GetComponent<ContinueWin>();

		// ヘルプ部品生成.
		continueHelp = ContinueHelp.makeContinueHelp( t_parent );

		makeObj.transform.SetParent(t_parent, false);

		makePlayer.Initialize(config_mask, rootObj, hp_mod, shopGameObject, result_msg, execCallBack);

		return makePlayer;
	}

	// Use this for initialization
	void Start() {

	}

	// Update is called once per frame
	void Update() {
		// While a communication or purchase error is pending, the whole state machine stops. The
		// current state is kept so that work resumes after ClearConnect.
		if(err_result != null) {
			return;
		}

		// The entry is re-read every frame so the header's orb and jewel totals follow server or
		// purchase updates.
		usrEntry = UserParameter.Instance.GetEntry();
		hp_mod.SetOrbText(usrEntry.game_orb,false);
		hp_mod.SetJewelText(usrEntry.game_jewel+usrEntry.social_jewel,false);

		switch (state) {
		case State.CONTINUE_IN:
			// Grows the window from scale 0 to 1 over MOVE_TIME. The mask blocks input behind it
			// until the window closes with END.
			unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_MINE], new Vector2(0, 0), new Vector2(1, 1), MOVE_TIME);
			configMask.SetActive(true);
			state = State.CONTINUE_IN_WAIT;
			break;
		case State.CONTINUE_IN_WAIT:
			if (unitMoveObject.IsMoveEnd()) {
				state = State.CONTINUE;
			} else {
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.CONTINUE_OUT:
			// Moves on before calling Continue so the request goes out once. After that, only the
			// callbacks in Continue move the state on: success goes to CONTINUE_OUT2, and an error
			// goes back to CONTINUE_OUT for a resend.
			state = State.CONTINUE_OUT_BEFORE_WAIT;
			Continue();
			break;
		case State.CONTINUE_OUT_BEFORE_WAIT:
			break;
		case State.CONTINUE_OUT2:
			resultMsg.End();
			unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_MINE], new Vector2(1, 1), new Vector2(0, 0), MOVE_TIME);
			continueHelp.setClose();
			state = State.CONTINUE_OUT_WAIT;
			break;
		case State.CONTINUE_OUT_WAIT:
			if (unitMoveObject.IsMoveEnd()) {
				// `nextState` was END for both Ok and Cancel, so the callback fires and the window
				// is then destroyed.
				state = nextState;
				if (state == State.END) {
					configMask.SetActive(false);
					if (CB != null) {
						CB(execStatus);
					}
				}
				Destroy(this.gameObject);
			} else {
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.GIVEUP_CONFIRM:
			popupObject = PopupWindow.MakePopupWindow(rootObj.transform);
			popupObject.Initialize("本当にギブアップしますか？", 1, 5, 6, giveupConfirm);
            // Both buttons are locked while the give-up popup is open, so a second press cannot be
            // queued behind it.
            subObj[SUB_OBJ_OK_BUTTON].GetComponent<Button>().interactable = false;
            subObj[SUB_OBJ_CANCEL_BUTTON].GetComponent<Button>().interactable = false;
			state = State.GIVEUP_CONFIRM_WAIT;
			break;
		case State.GIVEUP_CONFIRM_WAIT:
			if (!popupObject.IsActiveAndEnabled()) {
				Destroy(popupObject.gameObject);
        			// `confirmStatus` was written by giveupConfirm. 0 returns to the question and
        			// recomputes whether continuing is affordable. Any other value closes the
        			// window without a server call, keeping execStatus 1.
        			if (confirmStatus == 0) {
					if (UserParameter.Instance.compJewel(UserParameter.Instance.GetEntry(), 50) > 0) {
                        subObj[SUB_OBJ_OK_BUTTON].GetComponent<Button>().interactable = true;
					}
					else {
                        subObj[SUB_OBJ_OK_BUTTON].GetComponent<Button>().interactable = false;
					}
                    subObj[SUB_OBJ_CANCEL_BUTTON].GetComponent<Button>().interactable = true;
					state = State.CONTINUE;
				} else {
					state = State.CONTINUE_OUT2;
				}
			}
			break;
		case State.JEWEL_SHOP_IN:
			jewelShopObject = shopGameObject.GetComponent<JewelShop>();
			// Hands buyMoneyButton to the shop, so a product tap there moves this window to
			// JEWEL_SHOP_BUY_BEFORE.
			jewelShopObject.Initialize(usrEntry, buyMoneyButton );
			state = State.JEWEL_SHOP_IN_WAIT_BEFORE;
			break;
		case State.JEWEL_SHOP_IN_WAIT_BEFORE:
			jewelShopObject.ButtonDisable(false);
			state = State.JEWEL_SHOP_IN_WAIT;
			break;
		case State.JEWEL_SHOP_IN_WAIT:
			hp_mod.SetOrbText(usrEntry.game_orb,false);
			hp_mod.SetJewelText(usrEntry.game_jewel+usrEntry.social_jewel,false);
			FMobject.SetFigureLong(usrEntry.social_jewel+usrEntry.game_jewel);
			// The shop deactivating itself is the only way back to the continue question.
			if (!jewelShopObject.IsActiveAndEnabled()) {
				configMask.SetActive(true);
				state = State.CONTINUE;
			}
			break;
		case State.JEWEL_SHOP_BUY_BEFORE:
			jewelShopData = null;
			// Looks up the tapped product by shop id in the master list loaded in Initialize. An
			// unknown id just returns to the shop.
			foreach (DataBase.MstSocialMoneyShop s in mstSocialMoneyShop){
				if (s.social_money_shop_id == BuyShopId) {
					jewelShopData  = s;
					break;
				}
			}
			if (jewelShopData == null) {
				state = State.JEWEL_SHOP_IN_WAIT_BEFORE;
			} else {
				popupObject = PopupWindow.MakePopupWindow(rootObj.transform);
				popupObject.Initialize("「" + jewelShopData.context2 +"」を購入しますか", 1, 2, 2, jewelShopConfirm,"ic_jewel_64");
				jewelShopObject.ButtonDisable(true);
				state = State.JEWEL_SHOP_BUY_BEFORE_WAIT;
			}
			break;
		case State.JEWEL_SHOP_BUY_BEFORE_WAIT:
			if(!popupObject.IsActiveAndEnabled()) {
				Destroy(popupObject.gameObject);
				// Set by jewelShopConfirm: back to the shop, or on to the store purchase.
				state = this.nextState;
			}
			break;
		case State.JEWEL_SHOP_SITE:
			PM.PurchaseManager2.Instance.ClearConnect();
			// ClearConnect runs first so an earlier purchase's state does not carry into this one.
			// Update runs once right away to start processing.
			PM.PurchaseManager2.Instance.Buy(jewelShopData.product_id);
			PM.PurchaseManager2.Instance.Update();

			state = State.JEWEL_SHOP_SITE_WAIT;
			break;
		case State.JEWEL_SHOP_SITE_WAIT:
			PM.PurchaseManager2.Instance.Update();
			// The purchase is polled each frame. When it finishes, successful or not, the shop is
			// re-enabled, and OK is unlocked if the jewel total has reached 50. The error check
			// runs only while the purchase is still running.
			if( PM.PurchaseManager2.Instance.IsRunning() == false ) {
				state = State.JEWEL_SHOP_IN_WAIT_BEFORE;
				usrEntry = UserParameter.Instance.GetEntry();
				if(usrEntry.social_jewel + usrEntry.game_jewel >= 50) {
                    subObj[SUB_OBJ_OK_BUTTON].GetComponent<Button>().interactable = true;
				}
			}
			else if(PM.PurchaseManager2.Instance.IsError() ) {
				err_result = new DataBase.DB_Result();
				err_result.rc = 6;	// システムエラー.
			}
			break;
		}
	}

	public void Initialize(GameObject config_mask, GameObject root_obj, HeaderPanel hpMod,GameObject shop_gameObject, ResultMsg result_msg, callBack execCallBack) {
		configMask = config_mask;
		this.rootObj = root_obj;
		this.hp_mod = hpMod;
		this.shopGameObject = shop_gameObject;
		this.resultMsg = result_msg;
		CB = execCallBack;
		usrEntry = UserParameter.Instance.GetEntry();
		// Starts the window at zero scale, so it stays invisible until CONTINUE_IN animates it.
		subObj[SUB_OBJ_MINE].GetComponent<RectTransform>().localScale = new Vector2(0, 0);

		FMobject = DispParam(SUB_OBJ_NUM, 6, 40);
		FMobject.SetFigureLong(usrEntry.social_jewel+usrEntry.game_jewel);
		mstSocialMoneyShop = Parameter.Instance.GetSocialMoneyShopAll();

		// OK is clickable only when compJewel of the entry against 50 is positive; 50 matches the
		// -50 jewel change Continue sends.
		if( UserParameter.Instance.compJewel(usrEntry, 50) > 0 ) {
            subObj[SUB_OBJ_OK_BUTTON].GetComponent<Button>().interactable = true;
		}
		else {
            subObj[SUB_OBJ_OK_BUTTON].GetComponent<Button>().interactable = false;
		}

		execStatus = 0;
		confirmStatus = 0;
		state = State.CONTINUE_IN;
	}

	private readonly static string PREFAB_FONT_PATH = "Prefab/FontText";

	/// <summary>
	/// Creates a FontManager text under the given sub-object and left-aligns it near that object's
	/// left edge. For a 200-wide holder and font size 40, x = -100 + 10 = -90. The font prefab is
	/// loaded on first use and then cached.
	/// </summary>
	private FontManager DispParam(int objNum, int length, int fontSize, int font_color = 0) {
		if(prefab_font_resource == null) {
			prefab_font_resource = (GameObject)Resources.Load(PREFAB_FONT_PATH);
		}
		RectTransform objRect;
		GameObject newObject = GameObject.Instantiate(prefab_font_resource);

		objRect = subObj[objNum].GetComponent<RectTransform>();

		Vector2 pos = objRect.sizeDelta;
		pos.x = -pos.x / 2 + fontSize / 4f;
		pos.y = 0;

		newObject.transform.SetParent(subObj[objNum].transform, false);
		FontManager work = newObject.GetComponent<FontManager>();
		work.Initialize(length, fontSize,pos, FontManager.DispState.LEFT);
		work.SetFontColor(font_color);

		return work;
	}

	public bool IsActiveAndEnabled() {
		if (state == State.END) {
			return false;
		} else {
			return true;
		}
	}

	//外部から押した時の処理
	public void OkButton() {
		// Button handlers act only in the idle CONTINUE state, which ignores presses during
		// animations, popups and the shop.
		if (state == State.CONTINUE) {
			SoundManager.Instance.playSE(SoundDefine.SE_BUY);
			execStatus = 0;
			state = State.CONTINUE_OUT;
			this.nextState = State.END;
		}
	}

	//外部から押した時の処理
	public void CancelButton() {
		if (state == State.CONTINUE) {
			SoundManager.Instance.playSE(5);
			execStatus = 1;
			state = State.GIVEUP_CONFIRM;
			this.nextState = State.END;
		}
	}

	//外部から押した時の処理
	public void JewelButton() {
		if (state == State.CONTINUE) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);
			state = State.JEWEL_SHOP_IN;
		}
	}

	/// <summary>
	/// Shop callback: only the shop id is used; the item and sell arguments are ignored.
	/// </summary>
	void buyMoneyButton(int shopId, int itemId, int sellNum, int sellAmount) {
		Debug.Log("buy item2");
		state = State.JEWEL_SHOP_BUY_BEFORE;
		BuyShopId = shopId;
	}

	/// <summary>
	/// 0 returns to the shop; any other value proceeds to the store purchase.
	/// </summary>
	void jewelShopConfirm(int ExecStatus) {
		if (ExecStatus == 0) {
			this.nextState = State.JEWEL_SHOP_IN_WAIT_BEFORE;
		} else {
			this.nextState = State.JEWEL_SHOP_SITE;
		}
	}

	void giveupConfirm(int ConfirmStatus) {
		confirmStatus = ConfirmStatus;
	}

	void ExecuteGoogleStore() {
		Debug.Log("PlayStore_ok");

		if( jewelShopData.social_money_shop_id > purchasedata_class.skus_android.Length ) {
			Debug.Log("PurchaseManager:error");
			return;
		}

		Debug.Log("playstore:"+purchasedata_class.skus_android[ jewelShopData.social_money_shop_id -1 ]);

		if( PM.PurchaseManager2.Instance.IsInitialized() ) {
			if( PM.PurchaseManager2.Instance.IsEnablePurchase() ) {
				Debug.Log("PurchaseManager:ok");
				PM.PurchaseManager2.Instance.Buy(purchasedata_class.skus_android[ jewelShopData.social_money_shop_id -1 ]);
			}
			else {
				Debug.Log("PurchaseManager:no");
			}
		}
	}

	/// <summary>
	/// The error handler is registered before the request is sent, so failures during the call are
	/// caught. Both handlers unregister it and clear `is_connect`. A null result is recorded as rc
	/// -1.
	/// </summary>
	void Continue() {
		// 通信開始.
		is_connect = true;
		err_result = null;
		ServerControl.Instance.SetErrorCallBack( (DataBase.DB_Result res) => {
			if( res == null ) {
				Debug.Log(this.ToString()+" : rc-1" );							
				state = State.CONTINUE_OUT;

				// 移動して再通信せよ.
				err_result = new DataBase.DB_Result();
				err_result.rc = -1;
			}
			else {
				switch( res.rc ) {
				case 1: /*企画*/		break;
				case 2:					break;
				case 3: /*CUI*/			break;
				case 4:	/*外注 or デバッグ*/ break;
				case 5: /*運営*/		break;
				case 6: /*サーバーグル*/ break;
				case 7:	/*予備秘書とか*/	break;
				case 8: /*予備*/		break;
				case 9: /*エラーログ取り込み*/break;
				case 10:/*ユーザー*/	break;
				}

				Debug.Log(this.ToString()+" : rc"+res.rc.ToString()+" "+res.err );							
				// Back to CONTINUE_OUT so that, once the owner clears the error, Update sends the
				// request again.
				state = State.CONTINUE_OUT;

				// 移動して再通信せよ.
				err_result = res;
			}

			is_connect = false;
			ServerControl.Instance.SetErrorCallBack(null);
			
		} );

		// Asks the server to apply a -50 jewel change for the continue.
		ServerControl.Instance.SetContinue(UserParameter.Instance.addMaterial, 0,-50, null , (string jsonStr) => {
			Debug.Log("jsonStrSetPlayerAndEntry"+jsonStr);
			purchase_setContinue_res = SE.Utility.Json.Deserialize<DataBase.DB_Result>(jsonStr);
			DataBase.UsrEntry entry = UserParameter.Instance.GetEntry();
			
			setContinueRes = SE.Utility.Json.Deserialize<DataBase.SetContinue_Res>(jsonStr);
			// Jewel counts are copied into the local entry only when the response carries a user
			// row with a non-zero user id. Either way the dialog proceeds to close.
			if (setContinueRes.usr_entry != null && setContinueRes.usr_entry[0].user_id != 0) {
				entry.game_jewel = setContinueRes.usr_entry[0].game_jewel;
				entry.social_jewel = setContinueRes.usr_entry[0].social_jewel;		
				UserParameter.Instance.SetEntry(entry);
			}
			hp_mod.SetJewelText(entry.social_jewel+entry.game_jewel,false);

			usrEntry = UserParameter.Instance.GetEntry();
			state = State.CONTINUE_OUT2;

			ServerControl.Instance.SetErrorCallBack(null);
			is_connect = false;
			err_result = null;
		});
	}
}
