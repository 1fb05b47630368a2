/*
 * Runs the gacha lever panel that opens over the main screen. The static MakeGachaBar stores the
 * callbacks and the surrounding UI objects in static fields, picks one of two prefabs by material
 * type and calls Init, which sets up the buttons, the price and whether the player can afford a
 * draw. Update drives a state machine: GACHA_IN starts the tweens and hides the scroll menus and
 * header buttons, and GACHA_IN_WAIT plays them, with a tutorial detour. GACHA turns the lever
 * while it is held until it passes a threshold. GACHA_OUT and GACHA_OUT_WAIT run the tweens in
 * reverse, then call the exec, content or cancel callback and destroy the panel. Callbacks,
 * GachaNum and scrollMenuDispFlag are static, so each MakeGachaBar call replaces the values left
 * by the previous panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DataBase;

/// <summary>
/// Each of these delegates receives the current GachaNum, which is 1, 10 or 11.
/// </summary>
public delegate void GachaExec(int gachaType);
public delegate void GachaCancel(int gachaType);
public delegate void GachaContent(int gachaType);

public class gachaBar : MonoBehaviour 
{
	/// <summary>
	/// NONE, WORKING, WORKEND and FRAME_OUT have no case in Update, so the switch does nothing
	/// while in them.
	/// </summary>
	public enum State 
	{
		NONE = 0,
		GACHA_IN,
		GACHA_IN_WAIT,
		GACHA_OUT,
		GACHA_OUT_WAIT,
		GACHA,
		WORKING,
		WORKEND,
		FRAME_OUT,
		TUTORIAL_WAIT,
		SCENE_END,
	}
	State state;
	/// <summary>
	/// The lever's starting z rotation in degrees. It is restored on Init and on tap release.
	/// </summary>
	const float StartHandlePos = 188.0f;
	const float ALPHA = 0.7f;
	public GameObject[] ButtonObj;
	public GameObject textObj;
	public	GameObject		fadeRootObj;
	int rotate;
	FontManager FM;
	GameObject temoNumObject;

	const string PREFAB_FONT_PATH = "Prefab/FontText";
	private GameObject prefab_font_resource;

	public const int GACHA_MOVE_TIME = 5;
	public const int MENU_MOVE_TIME2 = 5;
	public int SE_NO = 91;

	/// <summary>
	/// Static callbacks set on each MakeGachaBar call; GACHA_OUT_WAIT calls one of them once the
	/// closing tween finishes.
	/// </summary>
	public static GachaExec callback = null;
	public static GachaCancel cancelCallback = null;
	public static GachaContent contentCallback = null;

	public static GameObject	captureButtonObj;
	public static GameObject	targetObj;
	public static GameObject[]	unitMenuObj;
	/// <summary>
	/// Menu positions to return to on close; only indices 0 and 2 are read.
	/// </summary>
	static Vector2[] BackupMenuPos = new Vector2[3];
	static Vector2		backupCaptureButton;
	Vector2 CapturePos2 = new Vector2(0.0f, 0.0f);
	/// <summary>
	/// The x target that unitMenuObj[2] slides to while the panel opens.
	/// </summary>
	Vector2 fieldMenuBackMenuPos = new Vector2(720.0f, 230.0f);
	SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();
	SE.Utility.MovePosition moveObject2 = new SE.Utility.MovePosition();
	SE.Utility.MovePosition[] moveObject3 = new SE.Utility.MovePosition[3];
	SE.Utility.MovePosition msvMoveObject = new SE.Utility.MovePosition();
	private GameObject[] scrollObj = new GameObject[2];
	private GameObject[] headderObj = new GameObject[2];
	/// <summary>
	/// True only while a tutorial window exists and reports that it is connecting.
	/// </summary>
	public bool IsConnect()
	{
		if(TutorialWinObject != null) {
			if(TutorialWinObject.IsConnect() == true) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns the error that ErrorCheckTutorial copied from the tutorial window; ClearConnect
	/// discards it.
	/// </summary>
	public DB_Result		GetErrResult()
	{
		return err_result;
	}
	public void			ClearConnect()
	{
		err_result = null;
	}

	private long maxValue;
	int materialType;
	bool GachaExecFlag;

	// タップ中かどうか
	bool	is_tap;

	// ガチャ実施可能か
	bool	gachaEneble;

	private	DataBase.UsrEntry usrEntry;
	/// <summary>
	/// Static, so the chosen draw count carries over to the next panel until MakeGachaBar sets it
	/// again.
	/// </summary>
	static int GachaNum = 1;

	bool GachaContentFlag;

	private TutorialWin TutorialWinObject;

	private static Transform	parent;
	private FingerObj			fingerObj;

	/// <summary>
	/// Records whether the scroll menus were showing when the panel opened, so a cancelled close
	/// brings them back only in that case.
	/// </summary>
	static bool scrollMenuDispFlag = false;

	/// <summary>
	/// backup_menu_pos must hold at least three entries or the copy loop throws. A material_type of
	/// 0 loads the GachaBar prefab, and any other value loads GachaBarG.
	/// </summary>
	public static GameObject MakeGachaBar (
		Transform i_parent,
		GameObject[] unit_menu_obj,
		GameObject capture_button_obj,
		GameObject target_obj,
		Vector2 backup_capture_button,
		Vector2[]	backup_menu_pos,
		int material_type,			// 0:マテリアル 1:マナ
		long max_value = 0,
		int gacha_num = 1,
		GachaExec gacha_exec = null,
		GachaCancel gacha_cancel = null,
		GachaContent gacha_content = null
	)
	{
		callback = gacha_exec;
		cancelCallback = gacha_cancel;
		contentCallback = gacha_content;
		captureButtonObj = capture_button_obj;
		targetObj = target_obj;
		unitMenuObj = unit_menu_obj;
		parent	= i_parent;
		backupCaptureButton = new Vector2(backup_capture_button.x, backup_capture_button.y);
		for (int i = 0; i < 3; i++) {
			BackupMenuPos[i] = new Vector2(backup_menu_pos[i].x, backup_menu_pos[i].y);
		}
		GameObject prefab;
		if(material_type == 0) {
			prefab = (GameObject)Resources.Load("Prefab/GachaBar");
		} else {
			prefab = (GameObject)Resources.Load("Prefab/GachaBarG");
		}
		GameObject go = (GameObject)Instantiate(prefab);
		go.transform.SetParent(i_parent, false);
		go.name = "GachaBar";

		gachaBar gb = go.GetComponent<gachaBar>();
		// GachaNum is set before Init because Init reads the static value to choose between the
		// single and the tenfold price.
		GachaNum = gacha_num;
		gb.Init(material_type, max_value, GachaNum);
		return go;
	}
	
	// Use this for initialization
	void Start () 
	{
	}

	private	UsrOption	usrOption;
	private	DB_Result	err_result = null;

	/// <summary>
	/// ButtonObj[0] is the lever and ButtonObj[7] the roulette button. Pairs 1/2 and 5/6 show
	/// opposite states: a count of 1 shows 1 and 6, and any other count shows 2 and 5.
	/// </summary>
	private void Init(int material_type, long max_value, int amount)
	{
		maxValue	= max_value;
		materialType = material_type;
		if(amount == 1) {
			ButtonObj [1].SetActive (true);
			ButtonObj [2].SetActive (false);
			ButtonObj [3].SetActive (false);
			ButtonObj [4].SetActive (false);
			ButtonObj [5].SetActive (false);
			ButtonObj [6].SetActive (true);
		} else {
			ButtonObj [1].SetActive (false);
			ButtonObj [2].SetActive (true);
			ButtonObj [3].SetActive (false);
			ButtonObj [4].SetActive (false);
			ButtonObj [5].SetActive (true);
			ButtonObj [6].SetActive (false);
		}

		state = State.GACHA_IN;

		RectTransform r;
		r = this.GetComponent<RectTransform>();
		// The panel starts at zero scale, so it stays invisible until the GACHA_IN tween enlarges
		// it.
		r.localScale = new Vector2 (0.0f, 0.0f);

		if (prefab_font_resource == null) {
			prefab_font_resource = Resources.Load (PREFAB_FONT_PATH) as GameObject;
		}
		temoNumObject = Instantiate (prefab_font_resource);		

		r = textObj.GetComponent<RectTransform>();
		Vector2 Pos = r.sizeDelta;
		Pos.x = -Pos.x / 2 + 4.0f;
		Pos.y = 0;
		temoNumObject.transform.SetParent (textObj.transform, false);		  
		FM = temoNumObject.GetComponent<FontManager>();
		FM.Initialize(8, 32, Pos, FontManager.DispState.RIGHT);

		// Both 10 and 11 draws show ten times the price; a maxValue of 300 displays 3000.
		if (GachaNum == 1) {
			FM.SetFigureLong(maxValue);
		} else {
			FM.SetFigureLong(maxValue*10);
		}

		for (int i = 0; i < 3; i++) {
			moveObject3[i] = new SE.Utility.MovePosition();
		}

		usrEntry = UserParameter.Instance.GetEntry();

		// gachaEneble depends only on affording the single price. A negative result from
		// compMaterial or compJewel is treated as not enough, which forces the disabled button 2
		// and blocks the lever.
		gachaEneble = true;
		if (materialType == 0)
		{
			if (UserParameter.Instance.compMaterial(usrEntry, maxValue) < 0)
			{
				ButtonObj[1].SetActive(false);
				ButtonObj[2].SetActive(true);
				Button b = ButtonObj[2].GetComponent<Button>();
				b.interactable = false;
				gachaEneble = false;
			} else {
				Button b = ButtonObj[2].GetComponent<Button>();
				b.interactable = true;
			}
			
			if (UserParameter.Instance.compMaterial(usrEntry, maxValue * 10) < 0)
			{
				Button b = ButtonObj[6].GetComponent<Button>();
				b.interactable = false;
			} else {
				Button b = ButtonObj[6].GetComponent<Button>();
				b.interactable = true;
			}
		}
		else
		{

			// チュートリアルを外さないと０にならない
			if (usrEntry.tutorial_id != 99)
			{
				ButtonObj[1].SetActive(false);
				ButtonObj[2].SetActive(true);
				Button b = ButtonObj[2].GetComponent<Button>();
				b.interactable = false;
				gachaEneble = false;
			}
			else
			{
				if (UserParameter.Instance.compJewel(usrEntry, maxValue) < 0)
				{
					ButtonObj[1].SetActive(false);
					ButtonObj[2].SetActive(true);
					Button b = ButtonObj[2].GetComponent<Button>();
					b.interactable = false;
					gachaEneble = false;
				} else {
					Button b = ButtonObj[2].GetComponent<Button>();
					b.interactable = true;
				}
			}

			// Button 6 is enabled only if the player can afford ten times maxValue.
			if (UserParameter.Instance.compJewel(usrEntry, maxValue*10) < 0)
			{
				Button b = ButtonObj[6].GetComponent<Button>();
				b.interactable = false;
			} else {
				Button b = ButtonObj[6].GetComponent<Button>();
				b.interactable = true;
			}
		}

		// handle
		Vector3 ea = ButtonObj[0].transform.eulerAngles;
		ButtonObj[0].transform.eulerAngles = new Vector3(ea.x, ea.y, StartHandlePos);

		// チュートリアル中はルーレットボタンを無効にする
		Button rouletteButton = ButtonObj[7].GetComponent<Button>();
		rouletteButton.interactable = true;
		// Tutorial step 9 locks the roulette button.
		if (usrEntry.tutorial_id == 9) {
			rouletteButton.interactable = false;
		}

		GachaExecFlag = false;
		GachaContentFlag = false;

		is_tap = false;

		// These lookups need SceneMain to already hold the main scroll view, scroll buttons and
		// header buttons; Update uses them without null checks.
		msv = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_SCROLL_OBJ).GetComponent<ScrollRect>();
		scrollObj[0] = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_SCROLL_BUTTON_OBJ_0);
		scrollObj[1] = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_SCROLL_BUTTON_OBJ_1);
		headderObj[0] = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_AD_BUTTON_OBJ);
		headderObj[1] = SceneMain.GetMainObject(SceneMain.EnumMainObject.MAIN_ROULETTE_BUTTON_OBJ);
	}

	private	GameObject		fadeObj;
	ScrollRect msv;
	
	// Update is called once per frame
	void Update () 
	{
		RectTransform r;
		Vector2 v = new Vector2();
		Vector2 v2 = new Vector2();
		Vector2 v1 = new Vector2();
		Vector2 v3 = new Vector2();

		// While the tutorial window reports an error or a connection in progress, the whole state
		// machine pauses for that frame.
		if(ErrorCheckTutorial() == true){
			return;
		}
		
		switch(state) {
		case State.GACHA_IN:
			r = this.GetComponent<RectTransform>();
			// The panel sits at (0, 90) and grows from scale 0 to 1 over MENU_MOVE_TIME2.
			r.anchoredPosition = new Vector2 (0, 90);
			r.localScale = new Vector2 (0.0f, 0.0f);
			v = new Vector2(0.0f, 0.0f);
			v2 = new Vector2(1.0f, 1.0f);
			unitMoveObject.SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, v, v2, MENU_MOVE_TIME2);
			
			r = captureButtonObj.GetComponent<RectTransform>();
			v.x = r.anchoredPosition.x;
			v.y = r.anchoredPosition.y;

			r = targetObj.GetComponent<RectTransform>();
			v1.y = r.anchoredPosition.y;
			v2.y = -568.0f;

			v3.y = v1.y;
			// The capture button slides along the line from its position to (0, -568), scaled by
			// height. For a capture at (100, 32) and a target y of -268, v3.x = 100 / 600 × 300 =
			// 50. v2 was already passed by value to SetMoveValue, so changing v2.y here does not
			// alter the scale tween.
			v3.x = v.x / (v.y - v2.y) * (v3.y - v2.y);
			v3.y = v1.y;

			moveObject2.SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, v, v3, MENU_MOVE_TIME2);
			moveObject3[0].SetMoveValueForGameObjectNowPosition(
				SE.Utility.MovePosition.MoveState.MoveLinier, 
				SE.Utility.MovePosition.MoveDirection.MoveY, 
				unitMenuObj[0],
				CapturePos2, 
				MENU_MOVE_TIME2);
			moveObject3[2].SetMoveValueForGameObjectNowPosition(
				SE.Utility.MovePosition.MoveState.MoveLinier, 
				SE.Utility.MovePosition.MoveDirection.MoveX, 
				unitMenuObj[2],
				fieldMenuBackMenuPos, 
				MENU_MOVE_TIME2);

			// スクロールメニュー表示フラグ取得
			scrollMenuDispFlag = scrollObj[0].GetComponent<scrollMenu>().IsScrollMenuDisp();
			// スクロールメニューオプション有無設定引数取得
			usrOption = UserParameter.Instance.GetOption();
			// スクロールメニューアウト設定呼出
			scrollObj[0].GetComponent<scrollMenu>().scrollMenuOut(usrOption.scroll_button);
			scrollObj[1].GetComponent<scrollMenu>().scrollMenuOut(usrOption.scroll_button);
			headderObj[0].GetComponent<RouletteButton>().DispOut();
			headderObj[1].GetComponent<RouletteButton>().DispOut();
			
			// スクロール戻す位置設定
			v.x = msv.horizontalNormalizedPosition;
			v.y = msv.verticalNormalizedPosition;
			// The main scroll view slides horizontally to 0 for material draws and to 1 otherwise;
			// its vertical position is kept.
			if(materialType == 0) {
				v2.x = 0f;
			} else {
				v2.x = 1f;
			}
			v2.y = msv.verticalNormalizedPosition;
			msvMoveObject.SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, v, v2, MENU_MOVE_TIME2);			
			
			state = State.GACHA_IN_WAIT;
			break;
			
		case State.GACHA_IN_WAIT:
			// Only the scale tween decides when opening ends; the other tweens use the same
			// MENU_MOVE_TIME2. In tutorial step 9 the panel and its buttons are dimmed to 0.7 grey
			// and a tutorial window is shown before input is allowed.
			if (unitMoveObject.IsMoveEnd()) {
				state = State.GACHA;
				if (usrEntry.tutorial_id == 9) {
					TutorialWinObject = TutorialWin.MakeTutorialWindow (parent, 100);
					TutorialWinObject.setPosition (new Vector2(0, -310));
					GetComponent<Image>().color = new Color (0.7f, 0.7f, 0.7f, 1f);
					ButtonObj [1].GetComponent<Image>().color = new Color (0.7f, 0.7f, 0.7f, 1f);
					ButtonObj [2].GetComponent<Image>().color = new Color (0.7f, 0.7f, 0.7f, 1f);
					ButtonObj [5].GetComponent<Image>().color = new Color (0.7f, 0.7f, 0.7f, 1f);
					ButtonObj [6].GetComponent<Image>().color = new Color (0.7f, 0.7f, 0.7f, 1f);
					ButtonObj [7].GetComponent<Image>().color = new Color (0.7f, 0.7f, 0.7f, 1f);
					if (fadeObj != null) {
						fadeObj.SetActive (true);
					}
					state = State.TUTORIAL_WAIT;
				}
			} else {
				v = unitMoveObject.CalcMoveValue();
				r = this.GetComponent<RectTransform>();
				r.localScale = new Vector2 (v.x, v.y);
				v = moveObject2.CalcMoveValue();
				r = captureButtonObj.GetComponent<RectTransform>();
				r.anchoredPosition = new Vector2 (v.x, v.y);
				moveObject3[0].CalcMoveValueGameObject();
				moveObject3[2].CalcMoveValueGameObject();
				
				// スクロール戻す位置設定
				v = msvMoveObject.CalcMoveValue();
				msv.horizontalNormalizedPosition = v.x;
			}
			break;
			
		case State.GACHA_OUT:
			r = this.GetComponent<RectTransform>();
			r.anchoredPosition = new Vector2 (0, 90);
			r.localScale = new Vector2 (1.0f, 1.0f);
			v = new Vector2(1.0f, 1.0f);
			v2 = new Vector2(0.0f, 0.0f);
			unitMoveObject.SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, v, v2, MENU_MOVE_TIME2);
			// When the player drew or chose contents, the capture button, menus, scroll menus and
			// header buttons are not moved back here and stay where they are.
			if(!GachaContentFlag &&!GachaExecFlag) {
				moveObject2.SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier, 
					SE.Utility.MovePosition.MoveDirection.MoveXY, 
					captureButtonObj,
					backupCaptureButton, 
					MENU_MOVE_TIME2);
				moveObject3[0].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier, 
					SE.Utility.MovePosition.MoveDirection.MoveY, 
					unitMenuObj[0],
					BackupMenuPos[0], 
					MENU_MOVE_TIME2);
				moveObject3[2].SetMoveValueForGameObjectNowPosition(
					SE.Utility.MovePosition.MoveState.MoveLinier, 
					SE.Utility.MovePosition.MoveDirection.MoveX, 
					unitMenuObj[2],
					BackupMenuPos[2], 
					MENU_MOVE_TIME2);
			}
			
			if(!GachaContentFlag &&!GachaExecFlag) {
				if(scrollMenuDispFlag == true) {
					
					// スクロールメニューオプション有無設定引数取得
					usrOption = UserParameter.Instance.GetOption();
					// スクロールメニューイン設定
					scrollObj[0].GetComponent<scrollMenu>().scrollMenuIn(usrOption.scroll_button);
				
					scrollObj[1].GetComponent<scrollMenu>().scrollMenuIn(usrOption.scroll_button);
				}
				headderObj[0].GetComponent<RouletteButton>().DispIn();
				headderObj[1].GetComponent<RouletteButton>().DispIn();
			}
			
			state = State.GACHA_OUT_WAIT;

			// ガチャ押下時処理が行われたら、指を殺す
			if (fingerObj != null) {
				fingerObj.Release ();
			}

			// 黒幕とる
			if (fadeObj != null) {
				fadeObj.SetActive (false);
			}
			break;
			
		case State.GACHA_OUT_WAIT:
			// Exactly one callback runs, in priority exec, then content, then cancel, and then the
			// panel destroys itself. GachaContentFlag is cleared only when a content callback
			// exists.
			if (unitMoveObject.IsMoveEnd()) {
				if(GachaExecFlag == true) {
					if (callback != null) {
						callback(GachaNum);
					}
				} else if (GachaContentFlag == true) {
					if (contentCallback != null) {
						contentCallback(GachaNum);
						GachaContentFlag = false;
					}
				} else {
					if (cancelCallback != null) {
						cancelCallback(GachaNum);
					}
				}
				Destroy (this.gameObject);
				state = State.SCENE_END;
			} else {
				v = unitMoveObject.CalcMoveValue();
				r = this.GetComponent<RectTransform>();
				r.localScale = new Vector2 (v.x, v.y);
				if(!GachaContentFlag &&!GachaExecFlag) {
					moveObject2.CalcMoveValueGameObject();
					moveObject3[0].CalcMoveValueGameObject();
					moveObject3[2].CalcMoveValueGameObject();
				}
			}
			break;
			
		case State.TUTORIAL_WAIT:
			// Once the tutorial window closes, a pointing finger appears over the panel and input
			// resumes in GACHA.
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				fingerObj = FingerObj.makeFigureObj (parent);
				fingerObj.setPosition (FingerObj.Position.MAIN_GACHA_WIN);
				fingerObj.setActive (true);
				state = State.GACHA;
			}
			break;
			
		case State.GACHA:
			// While held, the lever turns 4 degrees per frame from 188. After 40 frames it reaches
			// 28, which falls in (0, 30]; it is clamped to 30 and the draw fires. The count is per
			// frame, not per second.
			if (is_tap == true) {
				if (gachaEneble == false) {
					break;
				}
				Vector3 gea = ButtonObj[0].transform.eulerAngles;
				gea.z-= 4.0f;
				if (gea.z <= 30.0f && gea.z > 0.0f) {
					gea.z = 30.0f;
					GachaExecFlag = true;
					GachaContentFlag = false;
					state = State.GACHA_OUT;
				}
				ButtonObj[0].transform.eulerAngles = gea;
				SeCount++;
				if (SeCount >= 1) {
					SeCount = 0;
				}
			}
			break;
		default:
			break;
		}
	}
	
	
	/// <summary>
	/// The tap sound plays only on the first press until a release.
	/// </summary>
	public void tapGacha()
	{
		if (is_tap == false) {
			is_tap = true;
			SeCount = 0;
			SoundManager.Instance.playSE(SoundDefine.SE_GACHA_TAP);
		}
	}
	
	/// <summary>
	/// Releasing before the threshold snaps the lever back to 188, so a draw needs one unbroken
	/// hold.
	/// </summary>
	public void tapOffGacha()
	{
		if (is_tap == true) {
			is_tap = false;
			// ハンドルを初期位置に戻す
			Vector3 ea = ButtonObj [0].transform.eulerAngles;
			ButtonObj [0].transform.eulerAngles = new Vector3(ea.x, ea.y, StartHandlePos);
		}
	}

	private int SeCount;

	// ガチャキャンセル
	public void onBackButton()
	{
		// Cancel works only while idle in GACHA and not while the lever is held.
		if ((state == State.GACHA) && (is_tap == false)) {
			SoundManager.Instance.playSE (SoundDefine.SE_CANCEL);
			GachaContentFlag = false;
			state = State.GACHA_OUT;
		}
	}

	// 単発
	public void onBtn1Button()
	{
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		ButtonObj [1].SetActive (true);
		ButtonObj [2].SetActive (false);
		ButtonObj [5].SetActive (false);
		ButtonObj [6].SetActive (true);
		FM.SetFigureLong(maxValue);
		GachaNum = 1;
	}

	// １０回
	public void onBtn10Button()
	{
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		ButtonObj [1].SetActive (false);
		ButtonObj [2].SetActive (true);
		ButtonObj [5].SetActive (false);
		ButtonObj [6].SetActive (true);
		FM.SetFigureLong(maxValue*10);
		GachaNum = 10;
	}

	// １１連
	public void onBtn11Button()
	{
		// With a maxValue of 0 the 11-draw choice is ignored.
		if(maxValue != 0) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);
			ButtonObj [1].SetActive (false);
			ButtonObj [2].SetActive (true);
			ButtonObj [5].SetActive (true);
			ButtonObj [6].SetActive (false);
			FM.SetFigureLong(maxValue*10);
			GachaNum = 11;
		}
	}

	// コンテンツ
	public void onBtnContentButton()
	{
		// Sets GACHA_OUT from any state, including while the panel is still opening.
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		GachaContentFlag = true;
		state = State.GACHA_OUT;
	}

	public bool getGachaExec()
	{
		return GachaExecFlag;
	}

	public bool getGachaContent()
	{
		return GachaContentFlag;
	}

	/// <summary>
	/// Clearing the flag before the closing tween ends makes GACHA_OUT_WAIT run the content or
	/// cancel callback instead of exec.
	/// </summary>
	public void disableGachaExec()
	{
		GachaExecFlag = false;
	}

	public void	setFadeObj(GameObject fade_obj)
	{
		fadeObj = fade_obj;
	}

	public static void setScrollMenuDispFlag(bool scroll_menu_disp_flag)
	{
		scrollMenuDispFlag = scroll_menu_disp_flag;
	}
	
	public static bool getScrollMenuDispFlag()
	{
		return scrollMenuDispFlag;
	}


	/// <summary>
	/// チュートリアル「ガチャを引く」でエラー処理
	/// </summary>
	bool	ErrorCheckTutorial() {
		// Returns true whenever the tutorial window has an error result, after logging it and
		// keeping a copy for GetErrResult. It also returns true while a connection is in progress.
		// The rc cases take no action of their own.
		if (TutorialWinObject != null) {
			DB_Result	result = TutorialWinObject.GetErrResult () ;
			if (result != null) {
				switch (result.rc) {
				case 1:	break;
				case 2:	break;
				case 3:	break;
				case 4: break;
				case 5:	break;
				case 6:	break;
				case 7:	break;
				case 8:	break;
				case 9:	break;
				}
				Debug.Log (this.ToString () + " : rc" + result.rc + " " + result.err);
				err_result = result;
				return true;
			} else if (TutorialWinObject.IsConnect()) {
				return true;
			}
		}

		return false;
	}
}
