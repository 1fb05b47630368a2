/*
 * Shows the stage list for one map, the default party's face icons and the up and down arrows for
 * moving between maps. Initialize builds everything for the given map, and SetMapPos then scrolls
 * the island map to it and places the marker. An up or down click, taken only while idle, stores
 * the new map id, shrinks the icons, thumbnail and arrows and starts a scroll. Update plays that
 * scroll, rebuilds the stage icons for the new map and grows everything back before returning to
 * idle. Map ids start at 1 and index the thumbnail and island arrays as mapId - 1.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.Utility;

/// <summary>
/// ステージウインドウ
/// </summary>
public class StageWin : MonoBehaviour {
	public enum State {
		NONE		= 0,
		STAGE_WIN,
		SCROLL,
		SCROLL_WAIT,
		SCROLL_WAIT2,
		SCENE_END
	}

	private const string PREFAB_PATH = "Prefab/StageIcon";			// プレハブのパス
	public const int MOVE_TIME		= 10;
	public const int SCROLL_TIME	= 10;
	public const int OBJ_MINE		= 0;							// 自身
	public const int BACK_BUTTON	= 1;							// 戻る
	public const int STAGE_WIN_OBJ_MAX = 2;							// 項目最大
	/// <summary>
	/// Scroll y is STAGE_LENGTH minus an island's y, so a higher island gives a smaller content
	/// offset.
	/// </summary>
	public const float STAGE_LENGTH	= 5123f;						// ステージ全体の長さ
	private const int STAGE_OBJ_NAME = 0;							// ステージ名
	private const int STAGE_OBJ_THUM = 1;							// ステージサムネイル
	private const int STAGE_OBJ_UP	 = 2;							// 上移動可能
	private const int STAGE_OBJ_DOWN = 3;							// 下移動可能
	private const int STAGE_OBJ_MAX	 = 4;

	public const string PREFAB_SERVENT_PATH = "Prefab/ServentIcon";	// プレハブのパス

	/// <summary>
	/// STAGE_WIN is the idle state; both map buttons return at once in any other state.
	/// </summary>
	private State state = State.STAGE_WIN;
	private DataBase.MstBattleStage[] mstBattleStage;				// マスタレコード

	public GameObject[] stageObj;									// 自身のオブジェクト
	public GameObject content_obj;
	public Sprite[] thumSp;											// サムネイル画像
	public GameObject[] islandObj;									// 周辺冒険島表示

	private GameObject prefab_resource = null;
	private Rect padding = new Rect();
	private Rect Padding = new Rect();
	private float content_width;
	private float content_height;
	private float padding_content_height;
	private Vector2 iconSize;
	private DataBase.UsrEntry	 usrEntry;
	private DataBase.UsrBattleMap usrBattleMap;
	private int mapId;
	private int itemMax;

	private bool buttonDisable = false;
	private stageItem SI;
	private Vector2 addVecor;
	private Vector2[] islandPos;

	// サーヴェント選択用
	public GameObject scrollContentObj;
	/// <summary>
	/// One slot per stage icon; makeAllItem writes one per master record, so a map needs 8 or fewer
	/// records.
	/// </summary>
	private GameObject[] itemObj = new GameObject[8];
	public ServentScrollView[] ssv;
	public GameObject contentObj;
	private GameObject prefab_face_resource = null;
	/// <summary>
	/// Base positions of the four party slots; MakeDefaultFace shifts each by +50 x and -100 y, so
	/// slot 0 ends at (-166, -130).
	/// </summary>
	private Vector2[] FacePos = {
		new Vector2(-216.0f, -30),
		new Vector2( -72.0f, -30),
		new Vector2(  72.0f, -30),
		new Vector2( 216.0f, -30)
	};


	public GameObject islandArrowObj;
	public GameObject islandArrow0Obj;
	public GameObject islandArrow1Obj;

	/// <summary>
	/// Drives the content scroll; its end is what lets SCROLL_WAIT rebuild the icons.
	/// </summary>
	MovePosition unitMoveObject = new MovePosition();
	/// <summary>
	/// One scale tween shared by all stage icons: 1 to 0 when leaving a map, 0 to 1 after the
	/// rebuild.
	/// </summary>
	MovePosition IconMoveObject = new MovePosition();
	MovePosition ThumMoveObject = new MovePosition();
	MovePosition ArrowMoveObject0 = new MovePosition();
	MovePosition ArrowMoveObject1 = new MovePosition();

	private bool tutorialFlag;

	// Use this for initialization
	void Start () {
	}

	// Update is called once per frame
	void Update () {
		switch(state) {
		case State.SCROLL_WAIT:
			// The old icons shrink while the scroll runs, since both tweens last MOVE_TIME frames;
			// the rebuild waits for the scroll to finish.
			if( unitMoveObject.IsMoveEnd()) {
				// スクロールのデータを初期化
				mstBattleStage = Parameter.Instance.GetBattleStageByMapIdAll(mapId);
				usrBattleMap = UserParameter.Instance.GetBattleMap2();
				makeAllItem();
				IconMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
				for(int i=0; i < itemMax; i++) {
					// New icons are set to zero scale to match the start of the grow tween.
					itemObj[i].GetComponent<RectTransform>().localScale = new Vector2(0.0f, 0.0f);
				}
				// サムネイル変更
				stageObj[STAGE_OBJ_THUM].GetComponent<Image>().sprite = thumSp[mapId - 1];
				ThumMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, stageObj[STAGE_OBJ_THUM], new Vector2(1.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
				// 冒険島表示初期化
				islandArrowObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(islandPos[mapId - 1].x, islandPos[mapId - 1].y);
				ArrowMoveObject0.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, islandArrow0Obj, new Vector2(1.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
				ArrowMoveObject1.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, islandArrow1Obj, new Vector2(1.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
				scrollDisp();
				state = State.SCROLL_WAIT2;
			} else {
				Vector2 work;
				work = unitMoveObject.CalcMoveValue();
				scrollContentObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(work.x, work.y);
				IconMoveObject.CalcMoveValue();
				for(int i=0; i < itemMax; i++) {
					itemObj[i].GetComponent<RectTransform>().localScale = new Vector2(IconMoveObject.pos.x, IconMoveObject.pos.y);
				}

				ThumMoveObject.CalcMoveValueGameObjectScale();
				ArrowMoveObject0.CalcMoveValueGameObjectScale();
				ArrowMoveObject1.CalcMoveValueGameObjectScale();
			}
			break;
		case State.SCROLL_WAIT2:
			// Only the icon tween decides the end; the thumbnail and arrow tweens were started
			// with the same MOVE_TIME.
			if( IconMoveObject.IsMoveEnd()) {
				state = State.STAGE_WIN;
			} else {
				IconMoveObject.CalcMoveValue();
				for(int i=0; i < itemMax; i++) {
					itemObj[i].GetComponent<RectTransform>().localScale = new Vector2(IconMoveObject.pos.x, IconMoveObject.pos.y);
				}
				ThumMoveObject.CalcMoveValueGameObjectScale();
				ArrowMoveObject0.CalcMoveValueGameObjectScale();
				ArrowMoveObject1.CalcMoveValueGameObjectScale();
			}
			break;
		}
	}

	// 初期化（創る）
	public void Initialize(DataBase.UsrEntry UsrEntry,int map_id, stageItem callback = null) {
		state = State.STAGE_WIN;
		usrEntry = UsrEntry;
		SI = callback;
		Padding.Set(10, 10, 10, 10);
		iconSize.x = 409;
		iconSize.y = 119;
		mapId = map_id;

		// Stage records and the user's battle progress must be set before makeAllItem, which reads
		// both fields.
		mstBattleStage = Parameter.Instance.GetBattleStageByMapIdAll(mapId);
		usrBattleMap = UserParameter.Instance.GetBattleMap2();
		// Example: mapId 3 shows thumSp[2].
		stageObj[STAGE_OBJ_THUM].GetComponent<Image>().sprite = thumSp[mapId - 1];
		makeAllItem();
		// Needs at least one stage record for map_id, or indexing [0] throws.
		stageObj[STAGE_OBJ_NAME].GetComponent<Text>().text = mstBattleStage[0].map_name;

		// サーヴェント外見生成
		MakeDefaultFace();

		// マップに応じた表示制御
		scrollDisp();
	}

	// マップ位置初期化
	public void SetMapPos(Vector2[] island_pos) {
		// islandPos keeps the caller's array, so the y adjustments below change it in place and
		// would stack on a second call.
		islandPos = island_pos;
		islandPos[0].y +=  90.0f;		// UIの都合もあるので調整
		islandPos[1].y -=  30.0f;
		Vector2 pos = scrollContentObj.GetComponent<RectTransform>().anchoredPosition;
		// Uses the island one below the current map, so mapId must be 2 or more and Initialize
		// must already have set it. Example: mapId 3 reads islandPos[1]; a y of 1000 gives content
		// y 4123.
		pos.y = STAGE_LENGTH - islandPos[mapId - 2].y;
		scrollContentObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(pos.x, pos.y);
		islandArrowObj.SetActive(true);
		islandArrowObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(islandPos[mapId - 1].x, islandPos[mapId - 1].y);
	}

	public void Release()
	{
		RemoveBattleStageIconAll();
		prefab_resource = null;
	}
	
	public void RemoveBattleStageIconAll()
	{
		if(content_obj != null) {
			foreach(Transform child in content_obj.transform) {
				// Destroy takes effect at the end of the frame, so destroyed children remain in
				// the hierarchy until then.
				UnityEngine.GameObject.Destroy(child.gameObject);
			}
		}
	}

	public void RewriteItemButton(DataBase.UsrEntry usrEntry)
	{
		if(content_obj != null) {
			foreach(Transform child in content_obj.transform) {
				ShopItemIcon icon = child.GetComponent<ShopItemIcon>();
				if(icon != null) {
					// The two jewel counts are passed summed as one total.
					icon.RewriteButton(usrEntry.social_jewel + usrEntry.game_jewel, usrEntry);
				}
			}
		}
	}

	private void makeAllItem()
	{
		// 全部消す
		RemoveBattleStageIconAll();
		
		// 全部作る
		int idx = 0;
		// Icons follow the master array order; idx is both the icon's itemObj slot and its
		// position index.
		foreach(DataBase.MstBattleStage battleStage in mstBattleStage) {
			itemObj[idx] = MakeOneItem(idx, battleStage, usrBattleMap, SI);
			idx++;
		}
		itemMax = idx;

		// ScrollContentのサイズを調整
		UpdateScrollContentSize();
	}

	private GameObject MakeOneItem(int idx, DataBase.MstBattleStage battleStage, DataBase.UsrBattleMap usrBattleMap, stageItem callback)
	{
		// The prefab is loaded once and cached; Release clears the cache.
		if(prefab_resource == null) {
			prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
		}
		GameObject icon_obj = Instantiate(prefab_resource) as GameObject;
		icon_obj.transform.SetParent(content_obj.transform,false);
		// The name uses map_id with six digits, so every icon of map 3 is named icon_000003.
		icon_obj.name = string.Format("icon_{0:000000}", battleStage.map_id);
		// x = -205 + 205 * idx, so indexes 0, 1 and 2 land at -205, 0 and 205.
		icon_obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(-205+(205 * idx), -19.0f);
		icon_obj.GetComponent<StageIcon>().idx = idx;
		icon_obj.GetComponent<StageIcon>().mapId = battleStage.map_id;
		icon_obj.GetComponent<StageIcon>().stageId = battleStage.stage_id;
		icon_obj.GetComponent<StageIcon>().map_name = battleStage.map_name;
		icon_obj.GetComponent<StageIcon>().boss_id = battleStage.boss_id;
		icon_obj.GetComponent<StageIcon>().distance = battleStage.distance;
		icon_obj.GetComponent<StageIcon>().wave = battleStage.wave;
		icon_obj.GetComponent<StageIcon>().needAp = battleStage.need_ap;
		icon_obj.GetComponent<StageIcon>().usrBattleMap = usrBattleMap;
		icon_obj.GetComponent<StageIcon>().Initialize(idx, callback);
		return icon_obj;
	}
	
	public void UpdateScrollContentSize()
	{
	}
	
	private void scrollDisp()
	{
		// The down arrow is hidden only when mapId is 2.
		if(mapId != 2) {
			stageObj[STAGE_OBJ_DOWN].SetActive(true);
		} else {
			stageObj[STAGE_OBJ_DOWN].SetActive(false);
		}

		int max_map_id;
		// Without a progress record, only map 1 counts as reached.
		if(usrBattleMap == null) {
			max_map_id = 1;
		} else {
			max_map_id = usrBattleMap.map_id;
			// A fully cleared map unlocks the next one, capped below 11 and by island_id_max.
			// Example: map 4 all clear with island_id_max 6 gives 5, so viewing map 4 shows the up
			// arrow.
			if(usrBattleMap.stage_clear == (int)BattleStageClear.ALL_CLEAR &&
				max_map_id < 11 && max_map_id < usrEntry.island_id_max) {
				max_map_id++;
			}
		}

		if(max_map_id > mapId){
			stageObj[STAGE_OBJ_UP].SetActive(true);
		} else {
			stageObj[STAGE_OBJ_UP].SetActive(false);
		}
	}

	// チュートリアルフラグ
	public void setTutorialFlag(bool tutorial_flag) {
		tutorialFlag = tutorial_flag;
		if(tutorialFlag) {
			// The tutorial greys the up arrow; both click handlers also return early while the
			// flag is set.
			stageObj[STAGE_OBJ_UP].GetComponent<Image>().color = new Color(0.5f,0.5f,0.5f,1.0f);
		}
	}


	void MakeDefaultFace()
	{
		GameObject face_obj;

		// デフォルトパーティを取得
		DataBase.UsrFormation default_form = UserParameter.Instance.GetFormation(0);
		
		int i;
		int[] player_ids = new int[4];
		// Formation 0 supplies the four player ids shown as the default party.
		player_ids[0] = default_form.player_id_1;
		player_ids[1] = default_form.player_id_2;
		player_ids[2] = default_form.player_id_3;
		player_ids[3] = default_form.player_id_4;
		
		RemoveServentIconAll();
		RectTransform iconRect;
		for(i=0; i<4; i++) {
			// A player id of 0 or less gets an empty-slot icon with servent id 0; otherwise the
			// icon shows that player's character.
			if(player_ids[i] > 0) {
				face_obj = this.MakeServentIcon(i, UserParameter.Instance.GetPlayerFromPlayerID(player_ids[i]).character_id, player_ids[i]);
				iconRect = face_obj.GetComponent<RectTransform>();
				iconRect.anchoredPosition = new Vector2(FacePos[i].x+50.0f, FacePos[i].y-100.0f);
			} else {
				// サーヴェント選択肢
				face_obj = this.MakeServentIcon(i, 0);
				iconRect = face_obj.GetComponent<RectTransform>();
				iconRect.anchoredPosition = new Vector2(FacePos[i].x+50.0f, FacePos[i].y-100.0f);
			}
		}
	}

	public void RemoveServentIconAll()
	{
		if(contentObj != null) {
			ServentContent sc;
			// Only children carrying ServentContent are destroyed; other children of contentObj
			// stay.
			foreach(Transform child in contentObj.transform) {
				sc = child.gameObject.GetComponent<ServentContent>();
				if(sc != null) {
					GameObject.Destroy(child.gameObject);
				}
			}
		}
	}

	public GameObject MakeServentIcon(int idx, int servent_id, int player_id = 0)
	{
		GameObject icon_obj;
		// formId counts from 1: slot 0 is form 1.
		int formId = idx + 1;
		
		if(prefab_face_resource == null) {
			prefab_face_resource = Resources.Load(PREFAB_SERVENT_PATH) as GameObject;		// プレハブ読み込み
		}
		
		icon_obj = Instantiate(prefab_face_resource) as GameObject;
		icon_obj.transform.SetParent(contentObj.transform,false);
		icon_obj.name = string.Format("icon_{0:000000}", servent_id);
		
		// A servent_id of 0 still loads a sprite, from path ic_000000, for the empty-slot icon.
		if (servent_id >= 0) {
			string iconPath = string.Format("images/ServentIcon/ic_{0:000000}", servent_id);
			Sprite iconSp = Resources.Load<Sprite>(iconPath);
			icon_obj.GetComponent<Image>().sprite = iconSp;					// 顔グラ設定
		}
		icon_obj.GetComponent<ServentContent>().idx = idx;
		icon_obj.GetComponent<ServentContent>().id = servent_id;
		icon_obj.GetComponent<ServentContent>().playerId = player_id;
		icon_obj.GetComponent<ServentContent>().formId = formId;
		icon_obj.GetComponent<ServentContent>().setBattleFormNum();

		return icon_obj;
	}

	public void onUpButtonClick() {
		if(state != State.STAGE_WIN) {
			return;
		}
		if(tutorialFlag) {
			return;
		}
			// Moving up proceeds only if the master has stages for mapId + 1.
			DataBase.MstBattleStage[] stages = Parameter.Instance.GetBattleStageByMapIdAll(mapId+1);

			if(stages.Length != 0) {
				SoundManager.Instance.playSE(SoundManager.SeKinds.SYSTEM_SE_DECIDE);

				// The new id is saved into the suspend parameters right away, before any animation
				// runs.
				mapId++;

				// 選択しているマップIDをユーザーデータに保存
				SuspendParam suspendData = UserParameter.Instance.GetSuspendParameter();
				suspendData.battleMapId = mapId;
				UserParameter.Instance.SetSuspendParameter(suspendData);

				// Fetched here only for the title text; SCROLL_WAIT fetches the records again
				// before rebuilding.
				mstBattleStage = Parameter.Instance.GetBattleStageByMapIdAll(mapId);
				// Starts the shrink phase; SCROLL_WAIT in Update finishes it and rebuilds the
				// icons for the new mapId.
				IconMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, new Vector2(1.0f, 1.0f), new Vector2(0.0f, 0.0f), MOVE_TIME);
				stageObj[STAGE_OBJ_NAME].GetComponent<Text>().text = mstBattleStage[0].map_name;
				Vector2 vec = new Vector2();
				Vector2 vecTo = new Vector2();
				vec   = scrollContentObj.GetComponent<RectTransform>().anchoredPosition;
				vecTo = scrollContentObj.GetComponent<RectTransform>().anchoredPosition;
				// The scroll target uses the new mapId with the same formula as SetMapPos.
				vecTo.y = STAGE_LENGTH - islandPos[mapId - 2].y;
				unitMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, vec, vecTo, MOVE_TIME);
				ThumMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, stageObj[STAGE_OBJ_THUM], new Vector2(1.0f, 1.0f), new Vector2(1.0f, 0.0f), MOVE_TIME);
				ArrowMoveObject0.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, islandArrow0Obj, new Vector2(1.0f, 1.0f), new Vector2(1.0f, 0.0f), MOVE_TIME);
				ArrowMoveObject1.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, islandArrow1Obj, new Vector2(1.0f, 1.0f), new Vector2(1.0f, 0.0f), MOVE_TIME);
				state = State.SCROLL_WAIT;
			}
	}

	// 下ボタンクリック
	public void onDownButtonClick() {
		if(state != State.STAGE_WIN) {
			return;
		}
		if(tutorialFlag) {
			return;
		}
		// Map 1 is the lowest map, so there is nothing to move down to.
		if(mapId == 1) {
			return;
		}
			DataBase.MstBattleStage[] stages = Parameter.Instance.GetBattleStageByMapIdAll(mapId-1);

			if(stages.Length != 0) {
				SoundManager.Instance.playSE(SoundManager.SeKinds.SYSTEM_SE_DECIDE);

				mapId--;

				// 選択しているマップIDをユーザーデータに保存
				SuspendParam suspendData = UserParameter.Instance.GetSuspendParameter();
				suspendData.battleMapId = mapId;
				UserParameter.Instance.SetSuspendParameter(suspendData);

				mstBattleStage = Parameter.Instance.GetBattleStageByMapIdAll(mapId);
				IconMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, new Vector2(1.0f, 1.0f), new Vector2(0.0f, 0.0f), MOVE_TIME);
				stageObj[STAGE_OBJ_NAME].GetComponent<Text>().text = mstBattleStage[0].map_name;
				Vector2 vec = new Vector2();
				Vector2 vecTo = new Vector2();
				vec   = scrollContentObj.GetComponent<RectTransform>().anchoredPosition;
				vecTo = scrollContentObj.GetComponent<RectTransform>().anchoredPosition;
				vecTo.y = STAGE_LENGTH - islandPos[mapId - 2].y;
				unitMoveObject.SetMoveValue(MovePosition.MoveState.MoveLinier, vec, vecTo, MOVE_TIME);
				ThumMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, stageObj[STAGE_OBJ_THUM], new Vector2(1.0f, 1.0f), new Vector2(1.0f, 0.0f), MOVE_TIME);
				ArrowMoveObject0.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, islandArrow0Obj, new Vector2(1.0f, 1.0f), new Vector2(1.0f, 0.0f), MOVE_TIME);
				ArrowMoveObject1.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, islandArrow1Obj, new Vector2(1.0f, 1.0f), new Vector2(1.0f, 0.0f), MOVE_TIME);
				state = State.SCROLL_WAIT;
			}
	}
}
