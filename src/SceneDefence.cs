/*
 * Runs one battle stage as a frame-driven state machine. onCreate reads the suspended map and
 * stage, the four-slot formation and the stage master record, and passes them to a DefenceManager
 * that owns the actual battle. Each onUpdate then passes a fixed chain of gates: background load,
 * first fade-in, a pending scene end, window error checks and a frame wait. Only after that does
 * it dispatch on State. In State.NONE an open sub-menu (State2) takes the frame; otherwise one
 * flag-selected sequence (start, wave, chest collect, wave clear) advances through the shared
 * action_seq counter, or the live battle ticks. A win posts collected items to the server before
 * the result screens, a loss offers a continue, and tutorial windows preempt the flow whenever
 * their flag is still 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Reflection;
using DataBase;
using SE.NetClient;
using SE.Utility;

public class SceneDefence : SceneBase
{
	//table macro.
	public const int	MOVE_TIME2		= 5;
	/// <summary>
	/// Resources path of the face icon prefab; MakeServentIcon loads it on first use and caches it
	/// in prefab_face_resource.
	/// </summary>
	public const string PREFAB_SERVENT_PATH = "Prefab/ServentIcon";

	// State table
	public enum State
	{
		/// <summary>
		/// NONE is the live battle. Which part of it runs (start message, wave intro, chest
		/// collect, wave clear, fighting) is chosen by the is_*_action flags, not by a separate
		/// state.
		/// </summary>
		NONE					= 0,
		// 一定時間ウエイト
		WAIT,

		// 結果画面出力
		RESULT,
		RESULT_BRUNCH,
		RESULT_CONNECT_WAIT,
		RESULT_WAIT,
		
		// 勝利結果画面
		RESULT_WIN,
		RESULT_WIN_WAIT,
		
		// 敗北結果画面
		RESULT_LOSE,
		RESULT_LOSE_WAIT,
		
		// コンティニュー
		CONTINUE,

		/*TUTORIAL-BEFORE START*/
		TUTORIAL01,
		/// <summary>
		/// Each TUTORIALnn state creates a window and moves to its _BEFORE_WAIT2 partner. The
		/// partner waits for the window to close, records the flag locally, and then hands over to
		/// TUTORIAL_WAIT.
		/// </summary>
		TUTORIAL01_BEFORE_WAIT2,
		
		TUTORIAL02,
		TUTORIAL02_BEFORE_WAIT2,
		
		TUTORIAL03,
		TUTORIAL03_BEFORE_WAIT2,

		TUTORIAL04,
		TUTORIAL04_BEFORE_WAIT2,

		TUTORIAL05,
		TUTORIAL05_BEFORE_WAIT2,

		TUTORIAL06,
		TUTORIAL06_BEFORE_WAIT2,

		/// <summary>
		/// TUTORIAL_WAIT starts the server save. TUTORIAL_WAIT2 does nothing until the save
		/// callback in UpdateTutorialData copies nextState into state.
		/// </summary>
		TUTORIAL_WAIT,
		TUTORIAL_WAIT2,
		/*TUTORIAL-BEFORE END*/

		SCENE_END

	}
	/// <summary>
	/// state drives the main switch in onUpdate. nextState is read only by the tutorial save
	/// callback, as the state to resume after the save.
	/// </summary>
	private State	state;
	private State	nextState;

	// State2 table
	public enum State2
	{
		/// <summary>
		/// Sub-menu machine layered over State.NONE. While it is not NONE, subMenu replaces the
		/// whole battle update, so battle timers and gauges stop.
		/// </summary>
		NONE				= 0,

		// ダウンロード
		DOWNLOAD,
		DOWNLOAD_WAIT,
		
		// 撮影メニュー
		CAPTURE_IN,
		CAPTURE_IN_WAIT,
		CAPTURE,
		CAPTURE_WAIT,
		CAPTURE_OUT,
		CAPTURE_OUT_WAIT,
		CAPTURE_NEXT,
		CAPTURE_NEXT_WAIT,
		CAPTURE_NOT_PERMISSION,
		CAPTURE_NOT_PERMISSION_WAIT,
		CAPTURE_NOT_PERMISSION_CONFIRM,

		// 環境設定
		CONFIG_IN,
		CONFIG_IN_WAIT,
		CONFIG,
		CONFIG_OUT,
		CONFIG_OUT_WAIT,
		
		// 宝石ショップ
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

		SCENE_END
	}
	/// <summary>
	/// nextState2 is where a sub-menu goes once its closing wait ends. The buttons that open a menu
	/// set it to NONE first, and the jewel confirm popup overwrites it through jewelShopConfirm.
	/// </summary>
	private State2	state2;
	private State2	nextState2;

	/// <summary>
	/// is_scene_started becomes true after the first completed fade-in and is reset to true on
	/// continue. Until then onUpdate returns before any game logic runs.
	/// </summary>
	private bool is_scene_started;
	private bool is_scene_ended;
	/// <summary>
	/// Set by ChangeScene and SetStartTitle. From then on onUpdate only waits for the fade-out,
	/// releases the manager and starts next_scene_name.
	/// </summary>
	private bool is_scene_end_request;
	 
	/// <summary>
	/// Defaults to "map" in onCreate. SetStartTitle replaces it with "title", and BackButton leaves
	/// through whatever value it holds.
	/// </summary>
	private string next_scene_name;
	
	/// <summary>
	/// Frame wait set by SetWait. While is_wait is true, onUpdate refreshes only the header and
	/// returns before the treasure panel, the tutorials and the state switch.
	/// </summary>
	private bool	is_wait;
	private int		wait_cnt;

	/// <summary>
	/// The sequence flags below are tested in State.NONE in this priority: start, wave, chest
	/// collect, wave clear. Only the first true one runs in a frame.
	/// </summary>
	private bool		is_gameover_action;
	private bool		is_start_action;
	private bool		is_wave_action;
	/// <summary>
	/// Current wave, starting at 1. WaveClearActionUpdate increments it and compares it with
	/// mst_battle_stage.wave to decide whether a boss wave or the result comes next.
	/// </summary>
	private int			wave_no;
	/// <summary>
	/// Becomes true once wave_no passes the stage's wave count and the stage has a nonzero boss_id.
	/// It changes the wave intro, the clear condition and the continue setup.
	/// </summary>
	private bool		is_boss_battle;
	private bool		is_wave_clear_action;
	/// <summary>
	/// Step counter shared by every sequence update method. Each sequence sets it back to 0 when it
	/// finishes, so the next sequence starts at its own step 0.
	/// </summary>
	private int			action_seq;
	private bool		is_wave_enemy_enable;

	private bool		is_chest_collect_action;

	/// <summary>
	/// Unlike the other sequence flags, this one runs inside the live-battle branch, alongside the
	/// manager's normal Update.
	/// </summary>
	private bool		is_boss_appear_action;

	/// <summary>
	/// Static copies of the debug switch and the text component, so that static helpers such as
	/// IsDebug and DebugAddText can reach them. onCreate assigns them, and onUpdate refreshes
	/// is_debug_current every frame.
	/// </summary>
	public static bool	is_debug_current;
	public static Text	debug_text;
	public Text			debug_text_set;
	public Canvas		main_canvas;
	public Canvas		ui_canvas;
	public RectTransform	ui_chest_list_rt;
	/// <summary>
	/// Indexed by chest type minus 1 in ChestCollectUpdate, so chest types start at 1.
	/// </summary>
	public RectTransform[]	ui_chest_collect_ankers;
	public Animator		point_cursor_animator;

	/// <summary>
	/// Created in onCreate and released in onUpdate just before the next scene starts.
	/// </summary>
	private	DefenceManager	defence_manager;

	/// <summary>
	/// Four slots in formation order (player_id_1 to player_id_4). A slot is null where the
	/// formation id is 0, and the code tests for null before reading character_id.
	/// </summary>
	private	UsrPlayer[]		battle_players;

	private MstBattleStage	mst_battle_stage;
	
	/// <summary>
	/// Static copy of the suspend parameter's BattleMapBack, set in onCreate.
	/// </summary>
	public static string before_scene_name;

	public static bool IsDebug()
	{
		return is_debug_current;
	}

	/// <summary>
	/// Keeps a rolling on-screen log. The number of lines is counted as the text length minus its
	/// length with every "\n" removed. At 5 or more, everything up to and including the first
	/// newline is dropped before the new line is appended. With five lines shown, the oldest goes
	/// and the count stays at five.
	/// </summary>
	public static void DebugAddText(string str)
	{
		int cnt = debug_text.text.Length - debug_text.text.Replace("\n", string.Empty).Length;
		if (cnt >= 5)
		{
			int idx = debug_text.text.IndexOf('\n');
			string replaceString = debug_text.text.Substring(idx + 1);
			debug_text.text = replaceString + str + "\n";
		}
		else
		{
			debug_text.text = debug_text.text + str + "\n";
		}	
	}

	/// <summary>
	/// Order matters here: the debug statics come first because IsDebug is used below, and the
	/// stage, wave_no and players must exist before defence_manager.Initialize.
	/// </summary>
	protected override void onCreate()
	{
		is_debug_current = is_debug;
		debug_text = debug_text_set;
		is_scene_started = false;
		is_scene_ended = false;
		is_scene_end_request = false;
		
		next_scene_name = "map";
		Module.GetInstance().SideMaskEnabled();
		
		if (IsDebug())
		{
			// Debug copy also goes to the static field, because MakeDefaultFace reads the debug
			// settings through debug_ctrl_st.
			debug_ctrl_st = debug_ctrl;
		}

		// Map and stage come from the suspended parameters. With debug on, the stage id and then
		// the distance and boss id are overwritten on the record returned by
		// GetBattleStageByStageId.
		suspendParam = UserParameter.Instance.GetSuspendParameter();
		mapId = suspendParam.battleMapId;
		stageId = suspendParam.battleStageId;
		if (IsDebug() && debug_ctrl.use_debug)
		{
			stageId = debug_ctrl.ini_stage_id;
		}
		mst_battle_stage = Parameter.Instance.GetBattleStageByStageId(stageId);
		if (IsDebug() && debug_ctrl.use_debug)
		{
			mst_battle_stage.distance = debug_ctrl.ini_stage_distance;
			mst_battle_stage.boss_id = debug_ctrl.ini_stage_boss_id;
		}

		defence_manager = new DefenceManager();

		// Builds the four battle slots from formation 0. An id of 0 leaves the slot null.
		battle_players = new DataBase.UsrPlayer[4];
		DataBase.UsrFormation usrFormation = UserParameter.Instance.GetFormation(0);
		if (usrFormation.player_id_1 != 0)
		{
			battle_players[0] = UserParameter.Instance.GetPlayerFromPlayerID(usrFormation.player_id_1);
		}
		else
		{
			battle_players[0] = null;
		}
		if (usrFormation.player_id_2 != 0)
		{
			battle_players[1] = UserParameter.Instance.GetPlayerFromPlayerID(usrFormation.player_id_2);
		}
		else
		{
			battle_players[1] = null;
		}
		if (usrFormation.player_id_3 != 0)
		{
			battle_players[2] = UserParameter.Instance.GetPlayerFromPlayerID(usrFormation.player_id_3);
		}
		else
		{
			battle_players[2] = null;
		}
		if (usrFormation.player_id_4 != 0)
		{
			battle_players[3] = UserParameter.Instance.GetPlayerFromPlayerID(usrFormation.player_id_4);
		}
		else
		{
			battle_players[3] = null;
		}

		// The wave number must be set before Initialize, which receives it.
		wave_no = 1;
		defence_manager.Initialize(main_canvas, ui_canvas, battle_players, mst_battle_stage, wave_no);
		// A 30-frame pause before the start message sequence begins.
		SetWait(1);

		is_gameover_action = false;
		// The start message is the first sequence to run in State.NONE. Every other sequence flag
		// starts false.
		is_start_action = true;
		is_wave_action = false;
		is_wave_enemy_enable = false;
		is_boss_battle = false;
		is_wave_clear_action = false;
		is_chest_collect_action = false;
		is_boss_appear_action = false;

		// Shop list cached here for the shop-id lookup in JEWEL_SHOP_BUY_BEFORE.
		mstSocialMoneyShop = Parameter.Instance.GetSocialMoneyShopAll();

		// Builds the four face icons, computes each slot's gauge parameters and zeroes every
		// gauge.
		MakeDefaultFace();

		before_scene_name = suspendParam.BattleMapBack;

		usrEntry = UserParameter.Instance.GetEntry();
		// The header shows orbs and the sum of game and social jewels. onUpdate refreshes the same
		// values every frame.
		hp_mod.Initialize();
		hp_mod.SetOrbText(usrEntry.game_orb, true);
		hp_mod.SetJewelText(usrEntry.game_jewel + usrEntry.social_jewel, true);
		
		scrollButtonObj[0].SetActive(true);
		scrollButtonObj[1].SetActive(true);
		DataBase.UsrOption usrOption = UserParameter.Instance.GetOption();
		scrollButtonObj[0].GetComponent<scrollMenu>().scrollMenuRedisp(usrOption.scroll_button);
		scrollButtonObj[1].GetComponent<scrollMenu>().scrollMenuRedisp(usrOption.scroll_button);
		
		// Four movers are created; subMenu uses only indexes 0 and 1.
		for ( int i = 0;i < 4; i++){
			moveObject2[i] = new SE.Utility.MovePosition();
		}
		
		// Records where the menus start: 0 and 1 from MenuObj, 2 from UnitMenuObj[0]. CAPTURE_IN
		// slides back to entries 2 and 0.
		for ( int i = 0; i < 2; i++){
			BackupMenuPos[i].x = MenuObj[i].GetComponent<RectTransform>().anchoredPosition.x;
			BackupMenuPos[i].y = MenuObj[i].GetComponent<RectTransform>().anchoredPosition.y;
		}
		BackupMenuPos[2].x = UnitMenuObj[0].GetComponent<RectTransform>().anchoredPosition.x;
		BackupMenuPos[2].y = UnitMenuObj[0].GetComponent<RectTransform>().anchoredPosition.y;

		// getItem is preallocated to GET_ITEM_MAX entries, and SetGetItem fills it in order from
		// getItemCount.
		getItemCount = 0;
		for ( int i = 0; i < Define.GET_ITEM_MAX; i++){
			getItem[i] = new SE.Utility.GetItemData();
		}
		getItemPanel.Initialize();
		treasureChangeFlag = false;
		
		// firstFlag starts true and stays true if no progress record exists. n is the stage's
		// position in the map's stage list; if the stage is not in the list, n equals the list
		// length. For a stage third in the list, n = 2, and it counts as cleared when progress is
		// on a later map or stage_clear > 2 on this map.
		UsrBattleMap usrBattleMap = UserParameter.Instance.GetBattleMap2();
		MstBattleStage[] mstBattleStageData = Parameter.Instance.GetBattleStageByMapIdAll( mapId );
		if( null != usrBattleMap ){
			int n = 0;
			for( int idx = 0 ; idx < mstBattleStageData.Length ; idx++ ){
				if( mstBattleStageData[ idx ].stage_id == stageId ){
					break;
				}
				n++;
			}
			if( usrBattleMap.map_id > mapId ){
				firstFlag = false;
			}else if( ( usrBattleMap.map_id == mapId ) && ( usrBattleMap.stage_clear > n ) ){
				firstFlag = false;
			}
		}
		
		// On a first clear, the stage's bonus goes through SetGetItem with treasure type 0. It is
		// then counted in treasureCount[0] and posted with the battle result.
		if( true == firstFlag ){
            DataBase.MstBattleStage mstBattleStageData2 = Parameter.Instance.GetBattleStageByStageId( stageId );
			System.Collections.Generic.List<DataBase.MstBonus> tmpBonusList2 = mstBonusUtil.getBonusDataByBonusId( mstBattleStageData2.bonus_id );
			if( tmpBonusList2 != null ){
				foreach( DataBase.MstBonus tmpBonusData2 in tmpBonusList2){
					int tmpCnt2 = mstBonusUtil.getCalcBonusNum( tmpBonusData2 );
					SetGetItem( 0, tmpBonusData2.bonus_flag, tmpBonusData2.bonus_item_id, tmpCnt2 );
				}
			}
		}
		
		// Maps up to 2 keep the scene's built-in background and fade in at once. Other maps
		// request an asset-bundle image; map 5, for example, asks bundle "battlebg05" for
		// backgroundFilename[5]. onUpdate polls until it loads. That array only covers map ids up
		// to 12.
		if (mapId <= 2)
		{
			isBgLoad = true;
		}
		else
		{
			bgFileName = backgroundFilename[ mapId ];
			bgObject = ABMBufferManager.getAnObject(string.Format("battlebg{0:00}",mapId), bgFileName, false);
			isBgLoad = false;
		}

		// winFlag starts true. The loss paths set it to false before State.RESULT.
		state = State.NONE;
		state2 = State2.NONE;
		winFlag = true;
		
		SoundManager.Instance.KillAllBGM();
		SoundManager.Instance.playBGM(SoundDefine.BATTLE_BGM_NO);

		isGageMove = false;
		
		// When a background is still loading, the fade-in is deferred to onUpdate, after the
		// sprite has been assigned.
		if (isBgLoad) {
			Fade.FadeIn();
		}

	}

	protected override void onUpdate()
	{
		// Refreshed every frame so the Inspector's debug toggles take effect while the game runs.
		is_debug_current = is_debug;
		if (IsDebug() && debug_ctrl.use_debug)
		{
			debug_ctrl_st = debug_ctrl;
		}
		if (is_scene_ended)
		{
			return;
		}

		// 背景ロード完了待ち
		if (!isBgLoad)
		{
			// Polled each frame until the bundle reports loaded. The first loaded object is used
			// as a texture, and one sprite (pivot 1,1) is shared by all four background images.
			// Until then the method returns here, so no game logic runs.
			ABMM_OBJECT_STATUS status = (ABMBufferManager.GetObjectsStatus(string.Format("battlebg{0:00}",mapId), bgFileName)) ;
			if( status == ABMM_OBJECT_STATUS.loaded ){
				bgObject = ABMBufferManager.getAnObject(string.Format("battlebg{0:00}",mapId), bgFileName, false);
				Texture2D texture = (Texture2D)bgObject[0];
				Sprite sprite = Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (1,1));
				bgObj[0].GetComponent<Image>().sprite = sprite;
				bgObj[1].GetComponent<Image>().sprite = sprite;
				bgObj[2].GetComponent<Image>().sprite = sprite;
				bgObj[3].GetComponent<Image>().sprite = sprite;
				isBgLoad = true;
				Fade.FadeIn();
			}
			return;
		}
		
		// Entered only once: the game waits for the first fade-in to finish, and later frames skip
		// this block.
		if (!is_scene_started)
		{
			if (!Fade.IsInEnd())
			{
				return;
			}
			is_scene_started = true;
		}

		// A pending scene end blocks everything else. The manager is released and the scene
		// switched only after the fade-out completes.
		if (is_scene_end_request)
		{
			if (Fade.IsOutEnd())
			{
				defence_manager.Release();
				StartScene(next_scene_name, null);
			}
			return;
		}

		// Config Mord Error Check
		if (ErrorCheckConfig())
		{
			// Each ErrorCheck returns true in two cases: when a server error has already sent the
			// scene toward the title, or while its window is still connecting. Either way the
			// frame ends here.
			return;
		}

		// Continue Error Check
		if (ErrorCheckContinue())
		{
			return;
		}
		// The entry is reloaded every frame, so the header and the tutorial flag checks below see
		// values saved by other windows.
		usrEntry = UserParameter.Instance.GetEntry();
		if (ErrorCheckTutorial())
		{
			return;
		}
		
		//hpパネル表示更新
		hp_mod.SetJewelText(usrEntry.social_jewel+usrEntry.game_jewel, false);
		hp_mod.SetOrbText(usrEntry.game_orb, false);
		
		if (is_wait)
		{
			// SetWait(1) gives 30 frames: wait_cnt counts 30 down to 0 over 30 calls, and the
			// state switch resumes on the 31st.
			wait_cnt--;
			if (wait_cnt <= 0)
			{
				is_wait = false;
			}
			return;
		}

		// SetGetItem raises this flag. The panel shows treasureCount[1] to [5] in slots 0 to 4, so
		// the type-0 count from the first-clear bonus does not appear on the panel.
		if( true == treasureChangeFlag ){
			treasureChangeFlag = false;
			for( int idx = 0 ; idx < 5 ; idx++ ){
				getItemPanel.SetItemIcon( idx, treasureCount[ idx + 1 ] );
			}
		}

		//　チュートリアルリストの確認
		if ((int)state == (int)(State.NONE))
		{
			// menu_button
			int flag3 = tutorialControl.getTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE_MAP );
			// Tutorial triggers are tested in order, and only while state is still NONE, so at
			// most one fires per frame. Each fires while its flag reads 0, and BATTLE01 fires on
			// the first frame it is reached.
			int flag4 = tutorialControl.getTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE01 );
			if (flag4 == 0) {
				state = State.TUTORIAL01;
				Debug.Log(flag3);
			}
		}

		//　チュートリアルリストの確認
		if ((int)state == (int)(State.NONE))
		{
			int flag5 = tutorialControl.getTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE02 );
			if (flag5 == 0) {
				// Tutorial 02 waits until updateDefaultFace reports that a face gauge is moving
				// (isGageMove).
				if ( isGageMove ){
					state = State.TUTORIAL02;
				}
			}
		}
		//　チュートリアルリストの確認
		if ((int)state == (int)(State.NONE))
		{
			int flag6 = tutorialControl.getTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE03 );
			if (flag6 == 0) {
				// Tutorials 03, 04 and 05 wait until the manager reports a first servant that has
				// appeared, set off, or started a battle.
				BattleServent	bs = defence_manager.GetFirstAppearServent();
				if ( bs != null ){
					state = State.TUTORIAL03;
				}
			}
		}
		//　チュートリアルリストの確認
		if ((int)state == (int)(State.NONE))
		{
			// 行動指示
			int flag7 = tutorialControl.getTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE04 );
			if (flag7 == 0) {
					BattleServent	bs = defence_manager.GetFirstGoServent();
					if ( bs != null ){
						state = State.TUTORIAL04;
					}
			}
		}
		//　チュートリアルリストの確認
		if ((int)state == (int)(State.NONE))
		{
			// battle_area
			int flag8 = tutorialControl.getTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE05 );
			if (flag8 == 0) {
				BattleServent	bs = defence_manager.GetFirstBattleStartServent();
				if ( bs != null ){
					state = State.TUTORIAL05;
				}
			}
		}
		//　チュートリアルリストの確認
		if (state == State.RESULT_WIN)
		{
				// Intercepts the win item list the first time. After the tutorial is saved,
				// nextState returns to RESULT_WIN, and the entry stored by the save callback no
				// longer has this flag at 0.
				int flag9 = tutorialControl.getTutorialFlag(usrEntry, Define.TUTORIAL_FLAG_BATTLE06);
				if (flag9 == 0) {
					state = State.TUTORIAL06;
				}
		}

		switch (state)
		{
			case State.NONE:
				// An open sub-menu takes the whole frame, so no battle update, gauge fill or
				// tutorial window progress happens.
				if (state2 != State2.NONE)
				{
					subMenu();
					break;
				}
				if (is_start_action)
				{
					StartActionUpdate();
				}
				else if (is_wave_action)
				{
					// Camera updates are driven here only during the wave intro.
					WaveActionUpdate();
					if( null != defence_manager ){
						defence_manager.UpdateCamera();
					}
				}
				else if (is_chest_collect_action)
				{
					ChestCollectUpdate();
				}
				else if (is_wave_clear_action)
				{
					WaveClearActionUpdate();
				}
				else
				{
					// Live battle: face gauges fill, taps are enabled, and the boss entrance (if
					// active) runs together with the manager update.
					updateDefaultFace();

					if (defence_manager.IsTapEnabled() == false)
					{
						defence_manager.TapEnabled(true);
					}
				
					if (is_boss_appear_action)
					{
						UpdateBossAppearAction();
					}

					if (null != defence_manager)
					{
						// A gauge is clamped at 100000, so dividing it by 100000 gives 1 only when
						// it is full. A full slot calls MakeServentButton every frame until
						// something resets its gauge; the call returns early until the manager has
						// started and no wait is running.
						for ( int f_idx = 0; f_idx < faceWaitParam.Length; f_idx++ ) {
							if ( null != battle_players[ f_idx ] ){
								if ( battle_players[ f_idx ].character_id > 0 ) {
									if ( ( faceWaitParam[ f_idx ] / 100000 ) == 1 ) {
										MakeServentButton(f_idx);
									}
								}
							}
						}
						defence_manager.Update();

						// The leave array is read by slot position: entry i resets the servant by
						// id and zeroes gauge i.
						BattleServent[]	bss = defence_manager.GetLeaveServentArray();
						if ( bss != null ){
							for ( int i = 0; i < bss.Length; i++ ){
								if ( null != bss[ i ] ){
									defence_manager.ResetServent( bss[i].GetId() );
									faceWaitParam[ i ] = 0;
								}
							}
						}

						// Each nonzero dead id is matched against the slots' character ids. The
						// first match gets its formation re-set and its gauge zeroed, and the
						// break stops the search for that id.
						int[] deathSarbantID = defence_manager.GetDeathServentIdArray();
						if ( deathSarbantID != null ){
							for ( int sarbantID = 0; sarbantID < deathSarbantID.Length; sarbantID++ ){
								for ( int f_idx = 0; f_idx < faceWaitParam.Length; f_idx++ ) {
									if ( battle_players[ f_idx ] != null ){
										if ( ( deathSarbantID[ sarbantID ] != 0 ) && 
										     ( deathSarbantID[ sarbantID ] == battle_players[ f_idx ].character_id ) ){
											// エントリー情報の修正再出現までの時間をゼロに
											defence_manager.SetFormation( battle_players[ f_idx ] , f_idx );
											faceWaitParam[ f_idx ] = 0;
											break;
										}
									}
								}
							}
		
						}	
						
						// Game over is checked first. A normal wave also needs every servant back
						// home before chests are collected; a boss wave needs only the clear.
						if (defence_manager.IsGameOver())
						{
							is_gameover_action = true;
							state = State.RESULT;
							winFlag = false;
						}
						else if (is_boss_battle == false)
						{
							if (defence_manager.IsWaveClear() && defence_manager.IsServentGoHome())
							{
								StartChestCollect();
							}
						}
						else
						{
							if (defence_manager.IsWaveClear())
							{
								StartChestCollect();
							}
						}
					}
				}
				break;

			// チュートリアルメッセージ
			case State.TUTORIAL01:
			{
				// Tutorial windows open only after a fade-in has finished. Ids run 500, 510, 520,
				// 530, 540 and 550 for tutorials 01 to 06.
				if (!Fade.IsInEnd())
				{
					break;
				}
				// The window gets the finger and menu-control callbacks; dispFinger only acts on
				// id 510.
				TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 500);
				TutorialWinObject.setFinger( new dispFinger( this.dispFinger ) );
				TutorialWinObject.setMainMenuControl( new mainMenuControl( this.mainMenuControl ) );
				state = State.TUTORIAL01_BEFORE_WAIT2;
				break;
			}
			case State.TUTORIAL01_BEFORE_WAIT2:
			{
				// Once the window closes, the flag is set on the local entry and the window
				// released. TUTORIAL_WAIT then saves it.
				if ( !TutorialWinObject.IsActiveAndEnabled() ) {
					tutorialControl.setTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE01 );
					TutorialWinObject.Release();
					nextState = State.NONE;
					state = State.TUTORIAL_WAIT;
				}
				break;
			}

			// チュートリアルメッセージ
			case State.TUTORIAL02:
			{
				if (!Fade.IsInEnd())
				{
					break;
				}
				TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 510);
				TutorialWinObject.setFinger( new dispFinger( this.dispFinger ) );
				TutorialWinObject.setMainMenuControl( new mainMenuControl( this.mainMenuControl ) );
				state = State.TUTORIAL02_BEFORE_WAIT2;
				break;
			}
			case State.TUTORIAL02_BEFORE_WAIT2:
			{
				if ( !TutorialWinObject.IsActiveAndEnabled() ) {
					tutorialControl.setTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE02 );
					TutorialWinObject.Release();
					nextState = State.NONE;
					state = State.TUTORIAL_WAIT;
				}
				break;
			}

			// チュートリアルメッセージ
			case State.TUTORIAL03:
			{
				if (!Fade.IsInEnd())
				{
					break;
				}
				TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 520);
				TutorialWinObject.setFinger( new dispFinger( this.dispFinger ) );
				TutorialWinObject.setMainMenuControl( new mainMenuControl( this.mainMenuControl ) );
				state = State.TUTORIAL03_BEFORE_WAIT2;
				break;
			}
			case State.TUTORIAL03_BEFORE_WAIT2:
			{
				if ( !TutorialWinObject.IsActiveAndEnabled() ) {
					tutorialControl.setTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE03 );
					TutorialWinObject.Release();
					nextState = State.NONE;
					state = State.TUTORIAL_WAIT;
				}
				break;
			}

			// チュートリアルメッセージ
			case State.TUTORIAL04:
			{
				if (!Fade.IsInEnd())
				{
					break;
				}
				TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 530);
				TutorialWinObject.setFinger( new dispFinger( this.dispFinger ) );
				TutorialWinObject.setMainMenuControl( new mainMenuControl( this.mainMenuControl ) );
				state = State.TUTORIAL04_BEFORE_WAIT2;
				break;
			}
			case State.TUTORIAL04_BEFORE_WAIT2:
			{
				if ( !TutorialWinObject.IsActiveAndEnabled() ) {
					tutorialControl.setTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE04 );
					TutorialWinObject.Release();
					nextState = State.NONE;
					state = State.TUTORIAL_WAIT;
				}
				break;
			}

			// チュートリアルメッセージ
			case State.TUTORIAL05:
			{
				if (!Fade.IsInEnd())
				{
					break;
				}
				TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 540);
				TutorialWinObject.setFinger( new dispFinger( this.dispFinger ) );
				TutorialWinObject.setMainMenuControl( new mainMenuControl( this.mainMenuControl ) );
				state = State.TUTORIAL05_BEFORE_WAIT2;
				break;
			}
			case State.TUTORIAL05_BEFORE_WAIT2:
			{
				if ( !TutorialWinObject.IsActiveAndEnabled() ) {
					tutorialControl.setTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE05 );
					TutorialWinObject.Release();
					nextState = State.NONE;
					state = State.TUTORIAL_WAIT;
				}
				break;
			}

			// チュートリアルメッセージ
			case State.TUTORIAL06:
			{
				if (!Fade.IsInEnd())
				{
					break;
				}
				TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 550);
				TutorialWinObject.setFinger( new dispFinger( this.dispFinger ) );
				TutorialWinObject.setMainMenuControl( new mainMenuControl( this.mainMenuControl ) );
				state = State.TUTORIAL06_BEFORE_WAIT2;
				break;
			}
			case State.TUTORIAL06_BEFORE_WAIT2:
			{
				if ( !TutorialWinObject.IsActiveAndEnabled() ) {
					tutorialControl.setTutorialFlag( usrEntry, Define.TUTORIAL_FLAG_BATTLE06 );
					TutorialWinObject.Release();
					// Unlike the other tutorials, 06 resumes the win item list instead of NONE.
					nextState = State.RESULT_WIN;
					state = State.TUTORIAL_WAIT;
				}
				break;
			}

			//　チュートリアル後処理
			case State.TUTORIAL_WAIT:
			{
				// The finger is removed before saving. The state stays in TUTORIAL_WAIT2 until the
				// save callback runs; on error the scene heads to the title instead.
				if(null !=fingerObj){ 
					fingerObj.Release();
					fingerObj = null;
				}
				UpdateTutorialData();
				state = State.TUTORIAL_WAIT2;
				break;
			}
			case State.TUTORIAL_WAIT2:
			{
				break;
			}

			case State.RESULT:
				// A win posts the reward first and waits in RESULT_CONNECT_WAIT until the server
				// callback sets RESULT_BRUNCH. A loss goes straight to the result message.
				if( true == winFlag ){
					BattleResultReward();
					state = State.RESULT_CONNECT_WAIT;
				}else{
					state = State.RESULT_BRUNCH;
				}
				break;
			case State.RESULT_BRUNCH:
				
				// The result message is told the outcome, the map and stage, and whether this was
				// a first clear. The music switches to the matching jingle.
				resultMsg.Initialize( winFlag, mapId, stageId, firstFlag );
				if( true == winFlag ){
					SoundManager.Instance.KillAllBGM();
					SoundManager.Instance.playBGM(SoundDefine.BATTLE_WIN_BGM_NO);
				}else{
					SoundManager.Instance.KillAllBGM();
					SoundManager.Instance.playBGM(SoundDefine.BATTLE_LOSE_BGM_NO);
				}
				state = State.RESULT_WAIT;
			
				break;
				
			case State.RESULT_CONNECT_WAIT:
				break;
					
			case State.RESULT_WAIT:
				// Waits for the result message to close, then branches to the item list or the
				// continue window.
				if( false == resultMsg.IsActiveAndEnabled() ){
					if( true == winFlag ){
						state = State.RESULT_WIN;
					}else{
						state = State.RESULT_LOSE;
					}
				}
				break;
			
			case State.RESULT_WIN:
				
				// Lists the first getItemCount entries of getItem, i.e. everything collected this
				// battle, including a first-clear bonus.
				resultGetItemList = GetItemList.makeItemList(
						resultGetItem.transform,getItem, getItemCount, mapId, stageId, configMask );
				state = State.RESULT_WIN_WAIT;
			
				break;
				
			case State.RESULT_WIN_WAIT:
				if( false == resultGetItemList.IsActiveAndEnabled() ){
					ChangeScene("map");
				}
				break;

			// The continue window reports through continueExec. RESULT_LOSE_WAIT only idles;
			// continueExec sets the next state or the scene change.
			case State.RESULT_LOSE:
				continueWin = ContinueWin.makeContinueWin( resultGetItem.transform, configMask, rootObj, hp_mod, shopGameObject[ 1 ], resultMsg,
				                                           new ContinueWin.callBack( continueExec ) );
				state = State.RESULT_LOSE_WAIT;
				break;
				
			case State.RESULT_LOSE_WAIT:
				if( false == continueWin.IsActiveAndEnabled() ){
				}
				break;

			case State.CONTINUE:
				// Runs once the fade-out from continueExec has finished. The manager backs up and
				// clears the game-over state, and the start sequence runs again. wave_no and
				// is_boss_battle are kept, so the retry begins at the same wave.
				if ( Fade.IsOutEnd() ) {
					defence_manager.BackupGameOverInfo( wave_no );
					defence_manager.ResetGameOver();
					is_scene_started = true;
					is_start_action = true;
					is_wave_action = false;
					is_wave_enemy_enable = false;
					is_gameover_action = false;
					is_wave_clear_action = false;
					MakeDefaultFace();
					resultMsg.End();
					Destroy( continueWin );
					// On a boss retry only the music is stopped; WaveActionUpdate starts the boss
					// track again in its step 2.
					if( is_boss_battle == true )
					{
						defence_manager.SetCameraPosMax();
						SoundManager.Instance.KillAllBGM();
					}else{
						SoundManager.Instance.KillAllBGM();
						SoundManager.Instance.playBGM(SoundDefine.BATTLE_BGM_NO);
					}
					Fade.FadeIn();
					state = State.NONE;
				}
				break;
		}
	}

	/// <summary>
	/// Starts a fade-out and marks the end request. onUpdate performs the switch once the fade has
	/// finished.
	/// </summary>
	private void ChangeScene(string i_next_scene_name)
	{
		next_scene_name = i_next_scene_name;
		Fade.FadeOut();
		is_scene_end_request = true;
	}

	/// <summary>
	/// Counts onUpdate calls, 30 per unit: SetWait(2) blocks 60 calls.
	/// </summary>
	private void SetWait(int second)
	{
		is_wait = true;
		wait_cnt = 30 * second;
	}

	/// <summary>
	/// Step 0 shows the start message, step 1 waits for it to close and destroys it, and step 99
	/// clears the flag, sets a 30-frame wait and hands over to the wave intro.
	/// </summary>
	private void StartActionUpdate()
	{
		switch (action_seq)
		{
			case 0:
				effectMsgObj = EffectMsg.makeEffectMsg(
					effectMsgRoot.transform, EffectMsg.MsgState.MSG_START, 0);
				action_seq++;
				break;

			case 1:
				if( !effectMsgObj.IsActiveAndEnabled() ){
					Destroy(effectMsgObj.gameObject);
					action_seq = 99;
				}
				break;
			
			case 99:
				action_seq = 0;
				is_start_action = false;
				SetWait(1);
				StartWaveAction();
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Activates the wave intro sequence. action_seq must already be 0, which the calling sequences
	/// ensure.
	/// </summary>
	private void StartWaveAction()
	{
		is_wave_action = true;
		is_wave_enemy_enable = false;
	}

	/// <summary>
	/// Shows the wave or boss banner with wave_no. A normal wave then pans the camera to the enemy
	/// line (steps 10 to 99). A boss wave restarts the music and passes through steps 20 to 22 in
	/// three frames. Step 99 activates the radar: a normal wave starts the manager, while a boss
	/// wave hands over to the boss entrance, which starts the manager itself.
	/// </summary>
	private void WaveActionUpdate()
	{
		switch (action_seq)
		{
			case 0:
				if( false == is_boss_battle )
				{
					effectMsgObj = EffectMsg.makeEffectMsg
						(effectMsgRoot.transform, EffectMsg.MsgState.MSG_WAVE, wave_no );
				}else{
					effectMsgObj = EffectMsg.makeEffectMsg
						(effectMsgRoot.transform, EffectMsg.MsgState.MSG_BOSS, wave_no );
					SoundManager.Instance.KillAllBGM();
				}
				action_seq++;
				break;

			case 1:
				if( !effectMsgObj.IsActiveAndEnabled() ){
					Destroy(effectMsgObj.gameObject);
					action_seq++;
				}
				break;

			case 2:
				if( true == is_boss_battle )
				{
					SoundManager.Instance.playBGM(SoundDefine.BATTLE_BOSS_BGM_NO);
					action_seq = 20;
				}else{
					defence_manager.StartCameraMoveToEnemyLine();
					action_seq = 10;
				}
				break;
			
			case 10:
				if( defence_manager.IsCameraMoveToEnemyLine() == false)
				{
					action_seq = 99;
				}
				break;

			case 20:
				action_seq++;
				break;

			case 21:
				action_seq++;
				break;

			case 22:
				action_seq = 99;
				break;
				
			case 99:
				is_wave_action = false;
				action_seq = 0;
				defence_manager.ActiveRader(true);
					
				if( false == is_boss_battle )
				{
					defence_manager.Start(is_boss_battle);
				}else{
					StartBossAppearAction();
				}
				break;

			default:
				break;
		}
	}

	private void StartBossAppearAction()
	{
		is_boss_appear_action = true;
	}

	// ボス登場シーケンス
	public void UpdateBossAppearAction()
	{
		switch (action_seq)
		{
			case 0:
				// ボス生成開始
				defence_manager.MakeBoss(weak_object.transform);
				action_seq++;
				break;

			case 1:
				// ボス生成終了待ち
				if( defence_manager.IsMakeBoss() ){
					// ボス出現
					defence_manager.BossAppear();
					action_seq++;
				}
				break;
			
			case 2:
				// ボス着地待ち
				if( defence_manager.IsBossAppearLanding() ){
					// 壁破壊
					defence_manager.WallBreak(1);
					action_seq++;
					SetWait(1);
				}
				break;

			case 3:
				defence_manager.SetVisibleBossHpGage(true);
				// カメラ移動
				defence_manager.StartCameraMoveToServentLine();
				// SetCameraTargetToServent sets this offset back to 0 when the player focuses a
				// servant.
				defence_manager.SetCameraPosOffsetX(1, -250);
				action_seq++;
				break;

			case 4:
				// カメラ移動完了待ち
				if( defence_manager.IsCameraMoveToServentLine() ){
					action_seq = 99;
				}
				break;
			case 99:
				is_boss_appear_action = false;
				action_seq = 0;
				defence_manager.Start(is_boss_battle);
				break;
			default:
				break;
		}
	}



	private void StartWaveClearAction()
	{
		is_wave_clear_action = true;
	}
	
	/// <summary>
	/// Fades out, resets the wave while the screen is black, clears the radar, increments wave_no
	/// and fades back in. For a stage with wave = 3: clearing wave 3 gives wave_no 4 &gt; 3. With
	/// boss_id 0 that leads to a win; otherwise wave 4 becomes the boss wave.
	/// </summary>
	private void WaveClearActionUpdate()
	{
		switch (action_seq)
		{
			case 0:
				Fade.FadeOut();
				action_seq++;
				break;
			case 1:
				if (Fade.IsOutEnd())
				{
					defence_manager.ResetWave();
					action_seq++;
				}
				break;
			case 2:
				defence_manager.ReleaseRaderEnemyAll();
				defence_manager.UpdateRader();
				wave_no++;
				defence_manager.setWaveNo (wave_no);
				// The boss switch happens before the fade-in, so the camera is already at its boss
				// position when the screen becomes visible.
				if (mst_battle_stage.wave < wave_no && mst_battle_stage.boss_id != 0)
				{
					is_boss_battle = true;
					defence_manager.SetCameraPosMax();
				}
				Fade.FadeIn();
				action_seq++;
				break;

			case 3:
				if (Fade.IsInEnd())
				{
					SetWait(1);
					action_seq = 99;
				}
				break;
			case 99:
				is_wave_clear_action = false;
				action_seq = 0;
				// The stage-wave comparison is repeated here to choose between another intro (boss
				// or normal) and the win result.
				if( mst_battle_stage.wave < wave_no ){
					if( mst_battle_stage.boss_id != 0 ){
						StartWaveAction();
					}else{
						winFlag = true;
						state = State.RESULT;
					}
				}else{
					StartWaveAction();
				}

				break;

			default:
				break;
		}
	}

	public void StartChestCollect()
	{
		is_chest_collect_action = true;
	}

	/// <summary>
	/// Collects chests one at a time, always the front of the array. Step 0 reparents it under the
	/// UI list and starts flying it to the anchor for its type. Step 1 advances it and, when
	/// finished, credits its bonus items under the chest's type, releases it and returns to step 0.
	/// A null array ends the loop.
	/// </summary>
	public void ChestCollectUpdate()
	{
		switch (action_seq)
		{
			case 0:
			{
				Chest[]	cs = ChestManager.Instance.GetExistsChestArray();
				if ( null == cs ) {
					action_seq = 99;
					break;
				}

				ChestManager.Instance.ChangeParent( cs[ 0 ] , ui_chest_list_rt );
				cs[ 0 ].Collect( ui_chest_collect_ankers[ cs[ 0 ].type - 1 ] );
				action_seq++;
				break;
			}

			case 1:
			{
				Chest[]	cs = ChestManager.Instance.GetExistsChestArray();
				cs[ 0 ].UpdateCollect();
				if ( cs[0].IsCollect() == false )
				{
					List<MstBonus> tmpBonusList = mstBonusUtil.getBonusDataByBonusId( cs[ 0 ].bonus_id );
					if( tmpBonusList != null ){
						foreach( DataBase.MstBonus tmpBonusData in tmpBonusList){
							//ボーナスアイテム計算
							int tmpCnt = mstBonusUtil.getCalcBonusNum( tmpBonusData );
							SetGetItem( cs[ 0 ].type, tmpBonusData.bonus_flag, tmpBonusData.bonus_item_id, tmpCnt );
						}
					}
					ChestManager.Instance.ReleaseChest(cs[0]);
					action_seq = 0;
				}
				break;
			}

			case 99:
				// After the last chest, a normal wave goes to the wave-clear transition, while a
				// boss wave ends the battle as a win.
				action_seq = 0;
				is_chest_collect_action = false;
				if( is_boss_battle == false )
				{
					StartWaveClearAction();
				}
				else
				{
					state = State.RESULT;
					winFlag = true;
				}

				break;
		}
	}

	/// <summary>
	/// One step per frame for each sub-menu. Every menu ends by returning to nextState2 or NONE,
	/// which hands the frame back to the battle.
	/// </summary>
	private void subMenu(){
		
		RectTransform		m_Movement;
		UnityEngine.Vector2 mmin_NowPosition 	= new UnityEngine.Vector2();
		UnityEngine.Vector2 menu_NowPosition 	= new UnityEngine.Vector2();
		UnityEngine.Vector2 min_NowPosition		= new UnityEngine.Vector2(), max_NowPosition = new UnityEngine.Vector2();
		
		
		switch( state2 )
		{
				// 環境設定メニュー-----------------------------------------------------------------------------------
			case State2.CONFIG_IN:
				// The config window is created, then destroyed once it goes inactive; state2 then
				// returns to nextState2.
				configObject = ConfigWin.makeConfigWin( configRootObj.transform, configMask, null, false );
				configObject.setScrollButton( scrollButtonObj );
				state2 = State2.CONFIG_IN_WAIT;
				break;
				
			case State2.CONFIG_IN_WAIT:
				
				if ( false == configObject.IsActiveAndEnabled() ) {
					Destroy( configObject.gameObject );
					state2 = nextState2;
				}
				break;

				//　宝石価格に移動ボタン---------------------------
			case State2.JEWEL_SHOP_IN:
				
				{
					// The shop is given buyMoneyButton as its purchase callback. WAIT_BEFORE
					// re-enables its buttons, and IN_WAIT keeps the header current until the shop
					// closes.
					jewelShopObject = shopGameObject[1].GetComponent<JewelShop>();
					jewelShopObject.Initialize(usrEntry, new buyItem(buyMoneyButton));
					state2 = State2.JEWEL_SHOP_IN_WAIT_BEFORE;
				}
				
				break;
				
			case State2.JEWEL_SHOP_IN_WAIT_BEFORE:
				jewelShopObject.ButtonDisable(false);
				state2 = State2.JEWEL_SHOP_IN_WAIT;
				break;
				
			case State2.JEWEL_SHOP_IN_WAIT:
				//hpパネル表示更新
				hp_mod.SetOrbText(usrEntry.game_orb, false);
				hp_mod.SetJewelText(usrEntry.game_jewel+usrEntry.social_jewel, false);
				
				if( false == jewelShopObject.IsActiveAndEnabled() ){
					state2 = State2.NONE;
				}
				break;
				
			case State2.JEWEL_SHOP_BUY_BEFORE:
				jewelShopData = null;
				// Looks up the record for the shop id chosen in buyMoneyButton. If none matches,
				// the shop is simply re-enabled; otherwise a confirm popup opens and the shop
				// buttons are disabled while it is up.
				foreach( MstSocialMoneyShop p in mstSocialMoneyShop){
					if( p.social_money_shop_id == BuyShopId ){
						jewelShopData = p;
						break;
					}
				}
				
				if( null == jewelShopData ){
					state2 = State2.JEWEL_SHOP_IN_WAIT_BEFORE;
				}else{
					popupObject = PopupWindow.MakePopupWindow(  root_object.transform );
					popupObject.Initialize( "「" + jewelShopData.context2 + "」を購入しますか", 1, 2,
					                        2, new popupExec( jewelShopConfirm ) ,"ic_jewel_64");
					jewelShopObject.ButtonDisable(true);
					state2 = State2.JEWEL_SHOP_BUY_BEFORE_WAIT;
					break;
				}
				
				break;

			case State2.JEWEL_SHOP_BUY_BEFORE_WAIT:
				// After the popup, the flow follows nextState2 as set by jewelShopConfirm: back to
				// the shop or on to the purchase. If the callback never ran, nextState2 still
				// holds the NONE set by JewelButton.
				if( false == popupObject.IsActiveAndEnabled() ){
					Destroy( popupObject.gameObject );
					state2 = nextState2;
				}
				break;
				
				//　宝石ショップに行く---------------------------
			case State2.JEWEL_SHOP_SITE:
				
				// The purchase is pumped every frame. IsRunning is tested first, so an error is
				// acted on only while the purchase is still running. A finished purchase reloads
				// the entry and re-enables the shop.
				PM.PurchaseManager2.Instance.ClearConnect();
				PM.PurchaseManager2.Instance.Buy( jewelShopData.product_id );
				PM.PurchaseManager2.Instance.Update();
				state2 = State2.JEWEL_SHOP_SITE_WAIT;
				break;
				
			case State2.JEWEL_SHOP_SITE_WAIT:
				PM.PurchaseManager2.Instance.Update();
				if( false == PM.PurchaseManager2.Instance.IsRunning() ){
					state2 = State2.JEWEL_SHOP_IN_WAIT_BEFORE;
					usrEntry = UserParameter.Instance.GetEntry();
				}else if( true == PM.PurchaseManager2.Instance.IsError()){
					SetStartTitle();
				}
				break;
				
				// 撮影メニュー-----------------------------------------------------------------------------------
			case State2.CAPTURE_OUT:
				// Slides the unit menu to CapturePos (0, -240) along Y. MenuObj[0] is sent to its
				// own current x and the y of MenuObj[2], over the same duration.
				moveObject2[ 0 ].SetMoveValueForGameObjectNowPosition(
					MovePosition.MoveState.MoveLinier,
					MovePosition.MoveDirection.MoveY,
					UnitMenuObj[0],CapturePos, MOVE_TIME2 );
				m_Movement = MenuObj[0].GetComponent<RectTransform>();
				mmin_NowPosition.x 	= m_Movement.anchoredPosition.x;
				mmin_NowPosition.y 	= m_Movement.anchoredPosition.y;
				m_Movement = MenuObj[2].GetComponent<RectTransform>();
				max_NowPosition.y    = m_Movement.anchoredPosition.y;
				min_NowPosition.y = -568;
				menu_NowPosition.y = max_NowPosition.y;
				menu_NowPosition.x = mmin_NowPosition.x / ( mmin_NowPosition.y - min_NowPosition.y ) * ( menu_NowPosition.y - min_NowPosition.y );
				menu_NowPosition.x = mmin_NowPosition.x;
				menu_NowPosition.y = max_NowPosition.y;
				moveObject2[ 1 ].SetMoveValueForGameObjectNowPosition(
					MovePosition.MoveState.MoveLinier,
					MovePosition.MoveDirection.MoveXY,
					MenuObj[0],menu_NowPosition, MOVE_TIME2 );
				
				state2 = State2.CAPTURE_OUT_WAIT;
				break;
				
			case State2.CAPTURE_OUT_WAIT:
				// Both movers are stepped every frame until mover 1 finishes. MenuObj[1] is then
				// hidden so it does not appear in the screenshot; CAPTURE_WAIT shows it again.
				if( true == moveObject2[ 1 ].IsMoveEnd() ){
					MenuObj[1].SetActive( false );
					state2 = State2.CAPTURE;
				}else{
					moveObject2[ 0 ].CalcMoveValueGameObject();
					moveObject2[ 1 ].CalcMoveValueGameObject();
				}
				break;
				
			case State2.CAPTURE:
				SNSCapture.Instance.StartCaptureScreenshot();
				state2 = State2.CAPTURE_WAIT;
				break;
				
			case State2.CAPTURE_WAIT:
				if( true == SNSCapture.Instance.IsFinishCaptureScreenshot() ){
					MenuObj[1].SetActive( true );
					state2 = State2.CAPTURE_NEXT;
				}
				break;
			
			case State2.CAPTURE_NEXT:
				// The capture menu is shown with the player's material count. When it closes, the
				// menus slide back in.
				CaptureMenuObj.SetActive( true );
				captureMenu = CaptureMenuObj.GetComponent<CaptureMenu>();
				captureMenu.Initialize();
				captureMenu.SetMaterialText( UserParameter.Instance.getMaterial( usrEntry ), true );
				captureMenu.SetErrorMask( CaptureMaskObj );
				state2 = State2.CAPTURE_NEXT_WAIT;
				break;
			
			case State2.CAPTURE_NEXT_WAIT:
				if( false == captureMenu.IsActiveAndEnabled() ){
					state2 = State2.CAPTURE_IN;
				}
				break;

			case State2.CAPTURE_NOT_PERMISSION:
				// Without storage permission a notice popup appears instead. After it closes, the
				// menus slide back as after a capture.
				popup_permission = PopupWindow.MakePopupWindow( ui_canvas.transform );
				popup_permission.Initialize( "ファイルへのアクセスが許可されていません", 0, 3, 0, null, string.Empty ) ;
				state2 = State2.CAPTURE_NOT_PERMISSION_WAIT;
				break;

			case State2.CAPTURE_NOT_PERMISSION_WAIT:
				if ( false == popup_permission.IsActiveAndEnabled() ) {
					state2 = State2.CAPTURE_IN;
					Destroy( popup_permission.gameObject );
					popup_permission = null;
				}
				break;
			
			case State2.CAPTURE_NOT_PERMISSION_CONFIRM:
				break;

			case State2.CAPTURE_IN:
				// Returns the unit menu and main menu to the positions recorded in onCreate and
				// brings the header back. CAPTURE_IN_WAIT then ends in nextState2.
				moveObject2[ 0 ].SetMoveValueForGameObjectNowPosition(
					MovePosition.MoveState.MoveLinier,
					MovePosition.MoveDirection.MoveY,
					UnitMenuObj[0],BackupMenuPos[2] , MOVE_TIME2 );
				moveObject2[ 1 ].SetMoveValueForGameObjectNowPosition(
					MovePosition.MoveState.MoveLinier,
					MovePosition.MoveDirection.MoveY,
					MenuObj[0],BackupMenuPos[0], MOVE_TIME2 );
				hp_mod.HeaderPanelIn();
				state2 = State2.CAPTURE_IN_WAIT;
				break;
				
			case State2.CAPTURE_IN_WAIT:
				if( true == moveObject2[ 1 ].IsMoveEnd() ){
					state2 = nextState2;
				}else{
					moveObject2[ 0 ].CalcMoveValueGameObject();
					moveObject2[ 1 ].CalcMoveValueGameObject();
				}
				break;
		}
	}
	
	/// <summary>
	/// Appends one item at getItemCount and increments the counter for its treasure type.
	/// treasureCount has 6 entries, so treasure_type must be 0 to 5. The flag makes onUpdate redraw
	/// the panel on its next full pass.
	/// </summary>
	public void SetGetItem( int treasure_type, int item_type, int item_id, int item_num ){
		getItem[ getItemCount ].treasure_type = treasure_type;
		getItem[ getItemCount ].item_type = item_type;
		getItem[ getItemCount ].item_id = item_id;
		getItem[ getItemCount ].item_num = item_num;
		getItemCount++;
		treasureCount[ treasure_type ]++;
		treasureChangeFlag = true;
	}
	
	
	
	
	public GameObject gameEffect;
	public GameObject[] MenuObj;
	private GameObject prefab_face_resource;
	public GameObject faceContentObj;
	private DataBase.UsrFormation usrFormation;
	/// <summary>
	/// Player ids copied from formation 0 by MakeDefaultFace. updateDefaultFace treats a value
	/// above 0 as an occupied slot.
	/// </summary>
	int[] formationData = new int[4];
	public GameObject[] UnitMenuObj;
	public GameObject root_object;
	public GameObject weak_object;
	public HeaderPanel hp_mod;
	private DataBase.UsrEntry usrEntry;
	UsrPlayer[] usrPlayer = new UsrPlayer[4];
	public GameObject configRootObj;
	public GameObject configMask;
	private ConfigWin configObject;
	public GameObject[] shopGameObject;
	private JewelShop jewelShopObject;
	private PopupWindow popupObject;
	private Download downloadObj;
	private int BuyShopId;
	private MstSocialMoneyShop jewelShopData;
	private MstSocialMoneyShop[] mstSocialMoneyShop;
	private DB_Result purchase_shop_res;
	private PurchaseChargingMoney_Res purchase_charge_res;
	private CaptureMenu captureMenu;
	public GameObject CaptureMenuObj;
	public GameObject CaptureMaskObj;
	private PopupWindow popup_permission;

	private int getItemCount;
	public GetItemPanel getItemPanel;
	public GameObject rootObj;
	/// <summary>
	/// Indexes 0 to 2 are filled in onCreate and used by the capture slides.
	/// </summary>
	private Vector2[] BackupMenuPos = new Vector2[5];
	private Vector2 CapturePos = new Vector2( 0.0f, -240.0f );
	/// <summary>
	/// Base positions of the four face icons. Each icon is placed at its base position + (50, 54);
	/// slot 0, for example, lands at (-166, 24).
	/// </summary>
	private Vector2[] FacePos = new Vector2[]{new Vector2 (-216, -30),
											   new Vector2 ( -72, -30),
											   new Vector2 (  72, -30),
											   new Vector2 ( 216, -30)};
	/// <summary>
	/// Per-slot deploy gauge from 0 to 100000, where 100000 means full. Deploying, leaving, dying
	/// or rebuilding the faces sets it back to 0.
	/// </summary>
	private int[] faceWaitParam = new int[4];
	private int[] usrPlayerMoveParam = new int[4];
	private int[] usrPlayerWorkParam = new int[4];
	private int[] usrPlayerStaminaParam = new int[4];
	private float[] usrPlayerRecoveryParam = new float[4];
	private int[] usrPlayerTemoParam = new int[4];
	private MovePosition[] moveObject2 = new MovePosition[4];
	private SE.Utility.GetItemData[] getItem = new SE.Utility.GetItemData[Define.GET_ITEM_MAX];
	/// <summary>
	/// Counts of items received, indexed by treasure type 0 to 5.
	/// </summary>
	private int[] treasureCount = new int[6];
	private bool firstFlag = true;
	private SuspendParam suspendParam;
	private int mapId;
	private int stageId;
	public ResultMsg resultMsg;
	public GameObject resultGetItem;
	private GetItemList resultGetItemList;
	private ContinueWin continueWin;
	private bool treasureChangeFlag;
	private bool winFlag;
	/// <summary>
	/// Indexed directly by mapId; entry 0 is empty, and only maps above 2 read it.
	/// </summary>
	private string[] backgroundFilename = new string[]{ string.Empty,
													  "bst_0001","bst_0002","bst_0003",
													  "bst_0004","bst_0005","bst_0006",
													  "bst_0007","bst_0008","bst_0009",
													  "bst_0010","bst_0011","bst_0012"};
	public GameObject[] scrollButtonObj;

	public GameObject effectMsgRoot;
	private EffectMsg effectMsgObj;
	private TutorialWin TutorialWinObject;
	private FingerObj fingerObj;
	private bool isGageMove;
	
	private DataBase.DB_Result		purchase_playerAndEntry_res;
	private Object[] bgObject;
	private string bgFileName;
	private bool isBgLoad;
	public Sprite BgDefault;
	public GameObject[] bgObj;

	/// <summary>
	/// Rebuilds every face icon from formation 0. For occupied slots it caches move, work and
	/// stamina as forge values at the player's levels plus offsets. Recovery and temo come from
	/// debug settings when the debug slot matches. For a character whose type is the sixth entry of
	/// attrNameTbl, the b_ values are used without offsets; otherwise base plus offset. Empty slots
	/// get an id-0 icon and a null faceObj.
	/// </summary>
	private void MakeDefaultFace(){
		usrFormation = UserParameter.Instance.GetFormation(0);
		formationData[0] = usrFormation.player_id_1;
		formationData[1] = usrFormation.player_id_2;
		formationData[2] = usrFormation.player_id_3;
		formationData[3] = usrFormation.player_id_4;

		content_click_listener = new ServentContent.ContentClick (ContentClickButton3);

		RemoveServentIconAll();

		GameObject facePrefab;
		RectTransform facePrefabRT;
		
		for (int faceCnt = 0; faceCnt < 4; faceCnt++) {
			if (formationData[faceCnt] > 0) {
				usrPlayer[faceCnt] = UserParameter.Instance.GetPlayerFromPlayerID (formationData[faceCnt]);
				facePrefab =  MakeServentIcon (faceCnt, usrPlayer[faceCnt].character_id, formationData[faceCnt]);
				facePrefabRT = facePrefab.GetComponent<RectTransform> ();
				facePrefabRT.anchoredPosition = new UnityEngine.Vector2 (FacePos[faceCnt].x + 50, FacePos[faceCnt].y + 54);
				facePrefab.GetComponent<ServentContent> ().SetContentClickListener (content_click_listener);
				faceObj [faceCnt] = facePrefab;
				faceObj[ faceCnt ].GetComponent<ServentContent>().updateBattleStatus( 0, 0 );

				MstForgeParam f_mstForgeParam;
				f_mstForgeParam = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(
					usrPlayer[faceCnt].character_id, usrPlayer[faceCnt].move_level);
				usrPlayerMoveParam[faceCnt] = (int)(f_mstForgeParam.move+usrPlayer[faceCnt].move_offset);

				f_mstForgeParam = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(
					usrPlayer[faceCnt].character_id, usrPlayer[faceCnt].work_level);
				usrPlayerWorkParam[faceCnt] = (int)(f_mstForgeParam.work+usrPlayer[faceCnt].work_offset);
			
				f_mstForgeParam = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(
					usrPlayer[faceCnt].character_id, usrPlayer[faceCnt].stamina_level);
				usrPlayerStaminaParam[faceCnt] = (int)(f_mstForgeParam.stamina+usrPlayer[faceCnt].stamina_offset);
			
				MstCharacter mstCharacterBuf = Parameter.Instance.GetCharacter( usrPlayer[faceCnt].character_id );
				if ( IsDebug() )
				{
					if ( debug_ctrl_st.use_debug && debug_ctrl_st.kenki.ctrl_idx == faceCnt ) {
						usrPlayerRecoveryParam[faceCnt] = debug_ctrl_st.kenki.ini_recovery;
						usrPlayerTemoParam[faceCnt] = (int)debug_ctrl_st.kenki.temotte_max;
					}else{
						f_mstForgeParam = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(
							usrPlayer[faceCnt].character_id, usrPlayer[faceCnt].recovery_level);
						if( System.Array.IndexOf<string>(Define.attrNameTbl, mstCharacterBuf.type) + 1 == 6)
						{
							usrPlayerRecoveryParam[faceCnt] = (int)f_mstForgeParam.b_recovery;
							usrPlayerTemoParam[faceCnt] = f_mstForgeParam.b_temotte;
						}else{
							usrPlayerRecoveryParam[faceCnt] = (int)(f_mstForgeParam.recovery+usrPlayer[faceCnt].recovery_offset);
							usrPlayerTemoParam[faceCnt] = f_mstForgeParam.temotte+usrPlayer[faceCnt].temo_offset;
						}
					}
				}else{
					f_mstForgeParam = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(
						usrPlayer[faceCnt].character_id, usrPlayer[faceCnt].recovery_level);
					if( System.Array.IndexOf<string>(Define.attrNameTbl, mstCharacterBuf.type) + 1 == 6)
					{
						usrPlayerRecoveryParam[faceCnt] = (int)f_mstForgeParam.b_recovery;
						usrPlayerTemoParam[faceCnt] = f_mstForgeParam.b_temotte;
					}else{
						usrPlayerRecoveryParam[faceCnt] = (int)(f_mstForgeParam.recovery+usrPlayer[faceCnt].recovery_offset);
						usrPlayerTemoParam[faceCnt] = f_mstForgeParam.temotte+usrPlayer[faceCnt].temo_offset;
					}
				}
			} else {
				facePrefab = MakeServentIcon( faceCnt, 0, 0 );
				facePrefabRT = facePrefab.GetComponent<RectTransform>();
				facePrefabRT.anchoredPosition = new UnityEngine.Vector2 (FacePos[faceCnt].x + 50, FacePos[faceCnt].y + 54);
				faceObj [faceCnt] = null;
			}
			faceWaitParam[faceCnt] = 0;
		}
	}
	
	
	private void updateDefaultFace(){
		BattleCharaManager	bm = defence_manager.getBattleCharaManager();
		
		for (int faceCnt = 0; faceCnt < 4; faceCnt++) {
			if (formationData[faceCnt] > 0) {
				// Gain per frame is 100000 / max((30 − temo − recovery × 0.124) × 30, 7.2). With
				// temo 10 and recovery 50: (30 − 10 − 6.2) × 30 = 414, and 100000 / 414 truncates
				// to 241. That fills the gauge in 415 frames. The 7.2 floor limits the gain to
				// 13888 per frame.
				float calcPower = ( 30 - usrPlayerTemoParam[ faceCnt ] - usrPlayerRecoveryParam[ faceCnt ] * 0.124f )*30f;

				if ( calcPower < 216f / 30f ) {
					calcPower = 216f / 30f;
				}
				calcPower = 100000f / calcPower;
				faceWaitParam[ faceCnt ] += (int)calcPower;
				if (faceWaitParam [faceCnt] >= 100000) {
					faceWaitParam[faceCnt] = 100000;
				}

				float nowHp = 0.0f;
				float mstHp = 100.0f;
				
				if( ( null != battle_players ) &&  ( battle_players[faceCnt] != null ) &&
				    (battle_players[faceCnt].character_id != 0)){
					// Before the servant appears, the icon shows the gauge as a percentage (50000
					// gives 50) and reports movement for tutorial 02. After it appears, the icon
					// shows current HP as a percentage of max HP.
					BattleServent	bs = bm.FindServentFromIdx( faceCnt );
					if ( bs.IsAppear() == false ){
						faceObj[faceCnt].GetComponent<ServentContent>().updateBattleStatus ( 0, faceWaitParam[faceCnt]*100/100000 );
						if( faceObj[faceCnt].GetComponent<ServentContent>().isMove() ){
							isGageMove = true;
						}
					}else{
						nowHp = bs.GetHp();
						mstHp = bs.GetMstHp();
						faceObj[faceCnt].GetComponent<ServentContent>().updateBattleStatus ( 1, (int)(nowHp*100.0f/mstHp) );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Entries are null for empty slots, matching the null faceObj set in MakeDefaultFace.
	/// </summary>
	GameObject[] faceObj = new GameObject[4];
	private ServentContent.ContentClick content_click_listener;
	
	
	/// <summary>
	/// Removes only the children that carry a ServentContent, leaving other objects under
	/// faceContentObj in place.
	/// </summary>
	public void RemoveServentIconAll()
	{
		if ( faceContentObj != null )
		{
		foreach (Transform child in faceContentObj.transform){
				ServentContent tbl = child.gameObject.GetComponent<ServentContent>();
				if ( tbl != null ){
					Destroy(child.gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Instantiates the icon under faceContentObj, names it after the id in six digits (12 gives
	/// "icon_000012") and loads the matching sprite from images/ServentIcon. An id of 0 still loads
	/// ic_000000. formId is the slot index plus 1.
	/// </summary>
	public GameObject MakeServentIcon( int idx, int servent_id, int player_id = 0 )
	{
		GameObject parObj;

		int form_id = idx + 1;
		
		if ( prefab_face_resource == null ) {
			prefab_face_resource = Resources.Load(PREFAB_SERVENT_PATH) as GameObject;
		}
		parObj = (GameObject)Instantiate( prefab_face_resource );
		parObj.transform.SetParent( faceContentObj.transform, false );
		parObj.name = string.Format("icon_{0:000000}", servent_id );
		
		if( 0 <= servent_id ){
			string path = string.Format("images/ServentIcon/ic_{0:000000}", servent_id );
			Sprite spr = Resources.Load<Sprite>(path);
			parObj.GetComponent<Image>().sprite = spr;
		}
		
		parObj.GetComponent<ServentContent>().idx = idx;
		parObj.GetComponent<ServentContent>().id = servent_id;
		parObj.GetComponent<ServentContent>().playerId = player_id;
		parObj.GetComponent<ServentContent>().formId = form_id;
		parObj.GetComponent<ServentContent>().setBattleFormNum();
		
		return parObj;
	}
	
	/// <summary>
	/// Purchase callback from JewelShop. Only the shop id is kept; subMenu looks up the record on
	/// its next step.
	/// </summary>
	private void buyMoneyButton(int shopId, int itemId, int sellNum, int sellAmount ){
		Debug.Log("buy item2");
		state2 = State2.JEWEL_SHOP_BUY_BEFORE;
		BuyShopId = shopId;
	}

	/// <summary>
	/// Callback from the confirm popup: status 0 returns to the shop, any other value starts the
	/// purchase.
	/// </summary>
	private void jewelShopConfirm(int ExecStatus){
		if ( 0 == ExecStatus ) {
			nextState2 = State2.JEWEL_SHOP_IN_WAIT_BEFORE;
		}else{
			nextState2 = State2.JEWEL_SHOP_SITE;
		}
	}

	/// <summary>
	/// Status 0 reloads the entry, fades out and lets State.CONTINUE restart the battle once the
	/// fade ends; any other value leaves for the map.
	/// </summary>
	private void continueExec(int ExecStatus)
	{
		if (ExecStatus == 0)
		{
			usrEntry = UserParameter.Instance.GetEntry();
			Fade.FadeOut();
			state = State.CONTINUE;
		}
		else
		{
			ChangeScene("map");
		}
	}

	/// <summary>
	/// Finds the slot by comparing the clicked icon's player id with formation 0 in order. The
	/// camera focuses that servant only when its gauge is full. Empty icons (player id 0) are
	/// ignored.
	/// </summary>
	public void ContentClickButton3( ServentContent sc ){
		if( sc != null && sc.playerId != 0 ){
			DataBase.UsrFormation	usrFormation2 = UserParameter.Instance.GetFormation( 0 );
			if ( sc.playerId == usrFormation2.player_id_1 ) {
				if ( faceWaitParam[ 0 ] / 100000 == 1 ) {
					SetCameraTargetToServent(0);
				}
			}else if ( sc.playerId == usrFormation2.player_id_2 ) {
				if ( faceWaitParam[ 1 ] / 100000 == 1 ) {
					SetCameraTargetToServent(1);
				}
			}else if ( sc.playerId == usrFormation2.player_id_3 ) {
				if ( faceWaitParam[ 2 ] / 100000 == 1 ) {
					SetCameraTargetToServent(2);
				}
			}else if ( sc.playerId == usrFormation2.player_id_4 ) {
				if ( faceWaitParam[ 3 ] / 100000 == 1 ) {
					SetCameraTargetToServent(3);
				}
			}
		}
	}

	/// <summary>
	/// Deploys the slot's servant only when no scene end or wait is pending and the manager has
	/// started.
	/// </summary>
	public void MakeServentButton( int idx ){
		if (is_scene_end_request)
		{
			return;
		}
		if (is_wait)
		{
			return;
		}
		
		if (defence_manager == null)
		{
			return;
		}

		if ( defence_manager.IsStart() == false)
		{
			return;
		}

		defence_manager.ServentAppear( idx );
	}
	
	/// <summary>
	/// Same guards as MakeServentButton. The camera offset goes back to 0 before the camera targets
	/// the slot.
	/// </summary>
	public void SetCameraTargetToServent( int idx ){
		if (is_scene_end_request)
		{
			return;
		}
		if (is_wait)
		{
			return;
		}
		
		if (defence_manager == null)
		{
			return;
		}

		if ( defence_manager.IsStart() == false)
		{
			return;
		}
		defence_manager.SetCameraPosOffsetX(1, 0);
		defence_manager.SetTargetServent( idx );
	}

	/// <summary>
	/// Leaves for next_scene_name once the battle has started and no wait or end is pending.
	/// </summary>
	public void BackButton()
	{
		if (is_scene_end_request)
		{
			return;
		}
		if (is_wait)
		{
			return;
		}
		
		if (defence_manager == null)
		{
			return;
		}
		
		if ( defence_manager.IsStart() == false)
		{
			return;
		}
		
		ChangeScene(next_scene_name);
	}

	/// <summary>
	/// Jumps straight to the result as a win, so the items collected so far are posted to the
	/// server.
	/// </summary>
	public void WinButton()
	{
		if (is_scene_end_request)
		{
			return;
		}
		if (is_wait)
		{
			return;
		}
		winFlag = true;
		state = State.RESULT;
	}

	/// <summary>
	/// Jumps to the loss result, which opens the continue window after the result message.
	/// </summary>
	public void LoseButton()
	{
		if (is_scene_end_request)
		{
			return;
		}
		if (is_wait)
		{
			return;
		}
		winFlag = false;
		state = State.RESULT;
		is_gameover_action = true;
	}

	/// <summary>
	/// Random.Range with int bounds excludes the upper value, so the treasure type is 0 to 3 and
	/// the sample index is 0 to 2.
	/// </summary>
	public void TreasureButton()
	{
		if (is_scene_end_request)
		{
			return;
		}
		
		if (is_wait)
		{
			return;
		}
		
		int i,data;
		i = UnityEngine.Random.Range(0, 4);
		data = UnityEngine.Random.Range(0, 3);
		
		SetGetItem(i,GetItemSample[data].item_type,GetItemSample[data].item_id,GetItemSample[data].item_num);
	}
	
	private SE.Utility.GetItemData[] GetItemSample = new SE.Utility.GetItemData[]
	{new SE.Utility.GetItemData(){item_type = Define.ITEM_TYPE_ITEM,item_id = Define.ITEM.EXP_POTION,item_num = 1},
	 new SE.Utility.GetItemData(){item_type = Define.ITEM_TYPE_GAME_JEWEL,item_num = 100},
	 new SE.Utility.GetItemData(){item_type = Define.ITEM_TYPE_MATERIAL,item_num = 1000},
	 new SE.Utility.GetItemData(){item_type = Define.ITEM_TYPE_ORB,item_num = 200}};

	/// <summary>
	/// Opens config only from an idle sub-menu, with NONE as the return state.
	/// </summary>
	public void ConfigButton(){
		if ( is_wait ) {
			return;
		}
		
		if ( state2 == State2.NONE ) {
			SoundManager.Instance.playSE( SoundDefine.SE_OK );
			
			nextState2 = state2;
			state2 = State2.CONFIG_IN;
		}
	}

	public void JewelButton(){
		if ( is_wait ) {
			return;
		}
		
		if ( state2 == State2.NONE ) {
			SoundManager.Instance.playSE( SoundDefine.SE_OK );
			
			nextState2 = state2;
			state2 = State2.JEWEL_SHOP_IN;
		}
	}

	/// <summary>
	/// Also accepted while the menus are sliding back in, so a capture can restart right away.
	/// Without write permission the notice popup is shown instead of the capture.
	/// </summary>
	public void CaptureButton(){
		if ( is_wait ) {
			return;
		}
		
		if ( state2 == State2.NONE || state2 == State2.CAPTURE_IN_WAIT ) {
			SoundManager.Instance.playSE( SoundDefine.SE_OK );
			
			if( false == PermissionUtility.Check( PermissionUtility.EnumPermission.WRITE_EXTERNAL_STORAGE )){
				nextState2 = State2.NONE;
				state2 = State2.CAPTURE_NOT_PERMISSION;
			}else{
				nextState2 = State2.NONE;
				state2 = State2.CAPTURE_OUT;
				hp_mod.HeaderPanelOut();
			}
		}
	}

	private void ExecuteGoogleStore()
	{
		Debug.Log("PlayStore_ok");
		// Shop ids are 1-based: id 3 selects skus_android[2], and ids above the array length are
		// rejected.
		if (jewelShopData.social_money_shop_id > purchasedata_class.skus_android.Length) {
			Debug.Log("PurchaseManager:error");
			return;
		}
		Debug.Log ("playstore:" + purchasedata_class.skus_android[jewelShopData.social_money_shop_id - 1]);
		if (PM.PurchaseManager2.Instance.IsInitialized ()) {
			if (PM.PurchaseManager2.Instance.IsEnablePurchase ()) {
				Debug.Log ("PurchaseManager:ok");
				PM.PurchaseManager2.Instance.Buy (purchasedata_class.skus_android [jewelShopData.social_money_shop_id - 1]);
			}else{
				Debug.Log("PurchaseManager:no");
			}
		}
	}
	
	// finger.

	private void dispFinger( int mst_tutorial_id, int finger_id ) {
			// Only tutorial 510 uses the finger: a negative finger id removes it, any other value
			// creates it if needed and places it at the MAIN_BATTLE_02 position.
			if ( mst_tutorial_id == 510)
			{
				// tap
				if ( finger_id < 0 )
				{
				if(null !=fingerObj){ 
					fingerObj.Release();
					fingerObj = null;
				}
				}else{
					if(null==fingerObj){ 
						fingerObj = FingerObj.makeFigureObj( rootObj.transform ); }
					fingerObj.setPosition(FingerObj.Position.MAIN_BATTLE_02);
					fingerObj.setActive( true );
				}
			}
	}

	/// <summary>
	/// Tutorial menu-control callback; it returns true for every id and status.
	/// </summary>
	private bool mainMenuControl( int mst_tutorial_id, int status ) {
		return true;
	}


	/// <summary>
	/// True once the manager's first servant exists and reports that it has appeared.
	/// </summary>
	public bool IsFirstAppear()
	{
		// 最初の一体を取得
		BattleServent	bs = defence_manager.GetFirstAppearServent();
		if ( bs != null ) {
			if ( bs.IsAppear() == true )
			{
				return true;
			}
		}
		return false;
	}

	public void DebugKillButton()
	{
		defence_manager.DebugAllEnemyKill();
	}
	
	public void DebugServentLeaderKillButton()
	{
		defence_manager.DebugServentLeaderKill();
	}


    private void UpdateTutorialData()
    {
        // Any error result, with or without a response object, logs and sends the scene to the
        // title; the callback then unregisters itself.
        ServerControl.Instance.SetErrorCallBack
            ((DataBase.DB_Result res) =>
        {
            if (null == res)
            {
                Debug.Log(this.ToString() + " : rc-1");
                SetStartTitle();
            }
            else
            {
                Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
                if (6 != res.rc)
                {
                    SetStartTitle();
                }
                else
                {
                    SetStartTitle();
                }
            }
            ServerControl.Instance.SetErrorCallBack(null);
        });

        // Sends the entry's tutorial id and flag list. On success the entry is stored, state
        // resumes at nextState and the error callback is cleared.
        ServerControl.Instance.SetTutorialData
            (usrEntry.tutorial_id, usrEntry.tutorial_flag_list, 0, 0, 0, null, ((string jsonStr2) =>
        {
            Debug.Log("jsonStrSetPlayerAndEntry" + jsonStr2);
            purchase_playerAndEntry_res = SE.Utility.Json.Deserialize<DB_Result>(jsonStr2);
            UserParameter.Instance.SetEntry(usrEntry);
            state = nextState;
            ServerControl.Instance.SetErrorCallBack(null);
        }));
    }



	private void BattleResultReward()
	{
		// Registered before the request, so any failed result sends the scene to the title and
		// clears the callback.
		ServerControl.Instance.SetErrorCallBack
			( ( DataBase.DB_Result res ) =>
			  {
				if ( null == res ) {
					Debug.Log(this.ToString()+" : rc-1");
					SetStartTitle();
				}else{
					Debug.Log(this.ToString()+" : rc"+res.rc+" "+res.err);
					if( 6 != res.rc )
					{
						SetStartTitle();
					}else{
						SetStartTitle();
					}
				}
				ServerControl.Instance.SetErrorCallBack( null );
			} );


		Dictionary<string, string> dic = new Dictionary<string, string>();
		dic.Clear();
		// Keys are numbered from 1 per item. Two items give it_tp1, it_id1, it_nm1, it_lv1, it_ex1
		// and then the same five with 2; level and extra are sent as "0".
		int number = 1;
		//所持アイテムリスト
		for( int idx = 0 ; idx < getItemCount; idx++ ){
			string numStr = number.ToString();
			dic.Add( "it_tp" + numStr, getItem[idx].item_type.ToString() );
			dic.Add( "it_id" + numStr, getItem[idx].item_id.ToString() );
			dic.Add( "it_nm" + numStr, getItem[idx].item_num.ToString() );
			dic.Add( "it_lv" + numStr, "0" );
			dic.Add( "it_ex" + numStr, "0" );
			number++;
		}
		ServerControl.Instance.BattleResult
			(
				mapId,
				stageId,
				dic,
				null,
				( string jsonStr ) => {
				Debug.Log( "jsonStrSetPlayerAndEntry" + jsonStr );
				DataBase.DB_Result purchase_db_res = SE.Utility.Json.Deserialize<DataBase.DB_Result>( jsonStr );
				
				DataBase.BattleResultItem_Res  battle_result_item_res;
				DataBase.UsrEntry      t_usrEntry = UserParameter.Instance.GetEntry();
				battle_result_item_res = SE.Utility.Json.Deserialize<DataBase.BattleResultItem_Res>( jsonStr );
		
				// Currency fields are copied from the first returned entry only when its user id
				// is nonzero. Map progress and items are stored only when their lists are
				// non-empty, and the result screens then begin.
				if( null != battle_result_item_res.usr_entry )
				{
					if ( battle_result_item_res.usr_entry[0].user_id != 0 ) {
						t_usrEntry.social_jewel = battle_result_item_res.usr_entry[0].social_jewel;
						t_usrEntry.game_jewel = battle_result_item_res.usr_entry[0].game_jewel;
						t_usrEntry.game_orb = battle_result_item_res.usr_entry[0].game_orb;
						t_usrEntry.game_material = battle_result_item_res.usr_entry[0].game_material;
						UserParameter.Instance.SetEntry( t_usrEntry );
					}
				}
				if ( battle_result_item_res.battle_map_list != null && battle_result_item_res.battle_map_list.GetLength( 0 ) != 0 ) {
					UserParameter.Instance.SetAndUpdateBattleMap2(battle_result_item_res.battle_map_list);
				}
				if ( battle_result_item_res.item_list != null && battle_result_item_res.item_list.GetLength( 0 ) != 0 ) {
					UserParameter.Instance.SetItem(battle_result_item_res.item_list);
				}
				state = State.RESULT_BRUNCH;
				ServerControl.Instance.SetErrorCallBack( null );
			});
	}

	/// <summary>
	/// Routes the scene to the title through the same fade-out end request that onUpdate handles.
	/// </summary>
	private void SetStartTitle(){
		is_scene_end_request = true;
		Fade.FadeOut();
		next_scene_name = "title";
	}

	/// <summary>
	/// Checks the config window: a stored error result sends the scene to the title, and an ongoing
	/// connection pauses the frame. ErrorCheckContinue and ErrorCheckTutorial apply the same rule
	/// to their windows.
	/// </summary>
	private bool ErrorCheckConfig()
	{
		if ( configObject != null )
		{
			DataBase.DB_Result res = configObject.GetErrResult();
			if ( res != null )
			{
				Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
				SetStartTitle();
				return true;
			}
			if ( configObject.IsConnect() )
			{
				return true;
			}
		}
		return false;
	}

	private bool ErrorCheckContinue()
	{
		if ( continueWin != null )
		{
			DataBase.DB_Result res = continueWin.GetErrResult();
			if ( res != null )
			{
				Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
				SetStartTitle();
				return true;
			}
			if ( continueWin.IsConnect() )
			{
				return true;
			}
		}
		return false;
	}

	private bool ErrorCheckTutorial()
	{
		if ( TutorialWinObject != null )
		{
			DataBase.DB_Result res = TutorialWinObject.GetErrResult();
			if ( res != null )
			{
				Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
				SetStartTitle();
				return true;
			}
			if ( TutorialWinObject.IsConnect() )
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Instance debug settings from the Inspector, copied each frame into the statics used by
	/// IsDebug and MakeDefaultFace.
	/// </summary>
	public bool	is_debug;
	public DebugCtrl	debug_ctrl;
	public static DebugCtrl	debug_ctrl_st;
}
