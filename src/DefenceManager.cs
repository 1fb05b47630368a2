/*
 * Runs a lane-defence battle view. It finds the scene's cameras, lanes and UI roots, lays out
 * distance markers and the wall, and drives a character manager, a split camera, a radar and the
 * input that swipes servants between lanes. Initialize builds all of this from the stage's
 * distance and wave table. Update then steps, each frame, the camera, chests, characters, timed
 * enemy spawns, the clear and defeat checks, the radar and tap or drag input. On defeat,
 * BackupGameOverInfo snapshots the enemies or the boss HP so ResetGameOver can rebuild the battle
 * from them, while ResetWave prepares the next wave and keeps the existing characters.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Initialize has to run before the methods that use bc_manager, split_camera, rader_map or the
/// lane transforms, because it is the place where they are created or looked up.
/// </summary>
public class DefenceManager
{
	///カメラを動かせる最大位置
	private const float CAMERA_MAX_X = 4480.0f;

	//メインキャンバス
	private Canvas main_canvas;

	//UIキャンバス
	private Canvas ui_canvas;

	//ソーティングキャンバス配列(0:B1F,1:B2F,2:UI}
	private Canvas[] sorting_canvas;

	//カメラの子オブジェクトのルートトロファーム
	private RectTransform scroll_area_rt;

	//メインカメラ/サブカメラ
	private Camera cam_a, cam_b;
	
	//分割区切りルートトランスフォーム
	private RectTransform cam_separator_rt;

	//ボスリストルートトランスフォーム
	private RectTransform boss_list_rt;

	//ガイドリストルートトランスフォーム
	private RectTransform guide_list_rt;

	//キャラリストルートトランスフォーム
	private RectTransform chara_list_rt;

	//HPゲージリストルートトランスフォーム
	private RectTransform hp_gage_list_rt;

	//エレメントリストルートトランスフォーム
	private RectTransform attribute_list_rt;
	//レーン用
	private RectTransform[] lines_list_rt;
	//start・dead用
	private RectTransform start_line_rt;
	/// <summary>
	/// The dead line's anchoredPosition is the origin of the distance scale. Metre lines, the enemy
	/// spawn x, the camera limits and the wall position are all offset from it, and any enemy
	/// passing its x ends the battle.
	/// </summary>
	private RectTransform dead_line_rt;

	//レーダーUI
	private RectTransform rader_gage_rt;

	//エフェクトリスト
	private RectTransform[] effect_rt;


	//壁
	private RectTransform wall_rt;

	//宝箱UIルート
	private RectTransform chest_list_rt;

	private RectTransform boss_hp_gage_rt;				//!< ボスHPゲージUIルートトランスフォーム
	private RectTransform boss_hp_gage_bar_rt;			//!< ボスHPゲージ本体トランスフォーム

	//マウスカーソル
	private Animator point_cursor_animator;
	
	//カメラ移動UI
	private scrollMenu[] scroll_button;

	//バトルキャラマネージャ(他のスクリプトの関数を使いたい)
	private BattleCharaManager bc_manager;

	/// <summary>
	/// Created in Initialize and sized to the span from the dead line to the wall. Servant, enemy
	/// and boss marks are added as those characters are made, then refreshed every frame by
	/// UpdateRader.
	/// </summary>
	private RaderMap rader_map;

	//タップフラグ
	private bool is_tap_selecting;
	//選択したタップオブジェクト
	private TapObject tap_select_obj;
	//タップ開始位置記録
	private Vector3 tap_init_pos;

	//タップ有効
	private bool is_tap_enabled;

	//カメラスクロールボタンを押している時はカメラスクロールをしない
	static private bool is_scroll_button;

	//一つ前のタップしている位置を記録する
	private Vector2 bef_tap_pos;

	//前の移動始めからの移動力を保存しておく
	private bool is_inertia;
	/// <summary>
	/// Only x is used. On release it holds the last frame's drag delta scaled by 0.925, and it then
	/// decays by 0.925 each frame while is_inertia is set.
	/// </summary>
	private Vector2 accell_inertia;
	//プレイヤー情報
	private DataBase.UsrPlayer[] battle_players;
	

	//ゲームオーバー時の敵の情報
	//ボスバトルか
	private bool game_over_is_boss;
	//通常の情報
	private int game_over_wave_no;
	//敵作る用のデータ
	private DataBase.MstEnemy[] game_over_enemy_mst;
	//バトル中の敵のインデックス
	private int[] game_over_enemy_idx;
	//敵のレーンインデックス
	private int[] game_over_enemy_line;
	//敵のHP
	private float[] game_over_enemy_hp;

	//ボスの情報
	private float game_over_boss_hp;

	//冒険邸のステージ情報
	private DataBase.MstBattleStage mst_battle_stage;

	//現在のウェーブ
	private int waveNo;

	//フレームカウント
	private int frameCount;

	/// <summary>
	/// Stage distance divided by 50, so 1000 * map_width_rate equals 20 * distance. With metre
	/// lines at 20 units per metre, this puts the spawn x and the camera limit exactly the stage
	/// distance past the dead line. For example, distance 100 gives 2000 units, level with the 100
	/// m marker.
	/// </summary>
	private float map_width_rate;

	//バトルウェーブリスト
	private DataBase.MstBattleWave[] mstBattleWave;

	//バトルウェーブの状況
	//0 : 画面内に出てない,1 ：画面内に出てきてるけど登場前,2は出現終わってる
	private int[] battleWaveStatus = new int[200];

	/// バトルハウスのスプリットカメラ
	static private SplitCamera split_camera = null;

	//----------------------------------------------------------------------
	//フラグ

	//戦闘開始フラグ
	private bool is_start;						//!戦闘がスタートしているフラグ
	private bool is_gameover;					//!< ゲームオーバーフラグ
	private bool is_wave_clear;					//!< ウェーブクリアフラグ
	private bool is_boss_battle;				//!< ボスバトルフラグ
	/// <summary>
	/// Cleared by UpdateCamera as soon as camera 1 leaves TARGET_INERTIA_POS mode, so callers can
	/// poll IsCameraMoveToEnemyLine until the move has finished.
	/// </summary>
	private bool is_cam_move_enemy_line;		//!< カメラが敵ライン端へ移動し始めたか
	private bool is_cam_move_servent_line;		//!< カメラがスタート位置に移動し始めたか
	/// <summary>
	/// Static, like cam_free_cnt, is_scroll_button and split_camera, so the value is shared by
	/// every DefenceManager instance.
	/// </summary>
	static private bool is_cam_free;			//!< カメラが自由移動中かどうか
	/// <summary>
	/// Reaching 90 makes UpdateCamera switch camera 1 to the fastest enemy or to the boss.
	/// </summary>
	static private int cam_free_cnt;			//!< フレーム数をはかるためのカウンター
	private bool is_cam_scroll;					//!< スクロールしているかどうか
	/// <summary>
	/// Set when a drag starts on empty space and cleared when that drag is released. While it is
	/// set, the scroll buttons do not move the camera.
	/// </summary>
	private bool is_scroll_button_lock;			//!< スクロール用ボタンが押されたかどうか
	/// <summary>
	/// Latched so that the camera is sent to a dying boss only once. ResetGameOver and ResetWave
	/// clear it.
	/// </summary>
	private bool is_boss_dead_move_cam;			//!< ボスが死んだのでさいごの一歩前に移動したかどうか

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public DefenceManager()
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="i_main_canvas">メインUIキャンバス(スクロールが含まれるキャンバス)</param>
	/// <param name="i_ui_canvas">UIキャンバス</param>
	/// <param name="i_battle_players">バトルを行うプレイヤー一覧</param>
	/// <param name="wave_no">ウェーブ数</param>
	public void Initialize( Canvas i_main_canvas, Canvas i_ui_canvas, DataBase.UsrPlayer[] i_battle_players, DataBase.MstBattleStage i_mst_battle_stage, int wave_no)
	{
		//ウェーブの設定
		waveNo = wave_no;

		mst_battle_stage = i_mst_battle_stage;

		//ウェーブを取得
		mstBattleWave = Parameter.Instance.GetBattleWaveByStageId(mst_battle_stage.stage_id);

		//マップの基準値割合
		map_width_rate = (float)mst_battle_stage.distance / 50.0f;
      

		main_canvas = i_main_canvas;
		ui_canvas = i_ui_canvas;

		// Fixed sizes of three sorting canvases and two effect roots. The effect roots come from
		// the EffectList under canvas 0 and the one under canvas 2.
		sorting_canvas = new Canvas[3];
		effect_rt = new RectTransform[2];

		//スクロール領域
		scroll_area_rt = (RectTransform)main_canvas.transform.Find("ScrollArea");
		// Cameras, sorting canvases and all world-space roots are found by child name under
		// ScrollArea, so renaming any of these scene objects breaks the lookup.
		if(scroll_area_rt != null)
		{
			cam_a = scroll_area_rt.Find("Main Camera").GetComponent<Camera>();
			cam_b = scroll_area_rt.Find("Sub Camera").GetComponent<Camera>();

			//ソーティングキャンバス
			sorting_canvas[0] = scroll_area_rt.Find("SortingCanvas1").GetComponent<Canvas>();
			sorting_canvas[1] = scroll_area_rt.Find("SortingCanvas2").GetComponent<Canvas>();
			sorting_canvas[2] = scroll_area_rt.Find("SortingCanvas3").GetComponent<Canvas>();


			//レーンリストルートトランスフォーム
			RectTransform lines_root_rt = (RectTransform)sorting_canvas[0].transform.Find("Lines");
			this.lines_list_rt = new RectTransform[4];
			// The lanes are named Line1 to Line4 in the scene but stored at indices 0 to 3. Wave
			// rows later convert their 1-based line_no in the same way.
			for( int i = 0; i < 4; i++ )
			{
				this.lines_list_rt[i] = (RectTransform)lines_root_rt.Find( string.Format( "Line{0}", i + 1 ) );
			}
			start_line_rt = (RectTransform)lines_root_rt.Find("StartLine");
			dead_line_rt = (RectTransform)lines_root_rt.Find("DeadLine");

			//メートルライン作成
			for (int i = 0; i < 20; i++)
			{
				// Twenty markers, at 10, 20 and so on up to 200 metres. MakeMetreLine places each
				// one 20 units per metre from the dead line, so the last sits 4000 units out.
				MakeMetreLine(lines_root_rt, (i+1) * 10, dead_line_rt.anchoredPosition);
			}
			
			//壁初期化
			wall_rt = (RectTransform)sorting_canvas[0].transform.Find("Wall");

			//宝箱UIルートトランスフォーム
			chest_list_rt = (RectTransform)sorting_canvas[0].transform.Find("ChestList");

			//エレメントリストルートトランスフォーム
			attribute_list_rt = (RectTransform)sorting_canvas[0].transform.Find("AttributeList");


			//ボスリストルートトランスフォーム
			boss_list_rt = (RectTransform)( sorting_canvas[1].transform.Find("BossList") );

			//ガイドリストルートトランスフォーム
			guide_list_rt = (RectTransform)( sorting_canvas[1].transform.Find("GuideList") );

			//キャラリストルートトランスフォーム
			chara_list_rt = (RectTransform)( sorting_canvas[1].transform.Find("CharaList") );

			//HPゲージリストルートトランスフォーム
			hp_gage_list_rt = (RectTransform)( sorting_canvas[1].transform.Find("HpGageList") );
          
			//エフェクトリストルートトランスフォーム
			effect_rt[0] = ( RectTransform )( sorting_canvas[0].transform.Find( "EffectList" ) );
			effect_rt[1] = ( RectTransform )( sorting_canvas[2].transform.Find( "EffectList" ) );
		}

		//マウスカーソル
		point_cursor_animator = ui_canvas.transform.Find("PointerCursor").GetComponent<Animator>();

		//カメラ画面分割線RectTransform
		cam_separator_rt = ui_canvas.transform.Find("CamSeparator") as RectTransform;

		//レーダーゲージUI
		rader_gage_rt = ui_canvas.transform.Find("RaderGage") as RectTransform;

		boss_hp_gage_rt = ui_canvas.transform.Find( "BossHPGage" ) as RectTransform;
		// GetComponentsInChildren also returns the root and searches every depth. The first object
		// named gage becomes the bar that UpdateBossHpGage slides; if none matches, the bar stays
		// null and UpdateBossHpGage does nothing.
		foreach( RectTransform rt in boss_hp_gage_rt.GetComponentsInChildren<RectTransform>() )
		{
			if( rt.gameObject.name == "gage" )
			{
				boss_hp_gage_bar_rt = rt;
				break;
			}
		}

		scroll_button = new scrollMenu[2];
		// Index 0 is the right button and index 1 the left. Update asks each button IsLeft rather
		// than relying on this order.
		scroll_button[0] = ui_canvas.transform.Find("ScrollRight").GetComponent<scrollMenu>();
		scroll_button[1] = ui_canvas.transform.Find("ScrollLeft").GetComponent<scrollMenu>();

		// main_width is the x of the far end of the field: the dead line plus 20 units per metre
		// of stage distance. The same value is used for enemy spawns and camera limits.
		float main_width = dead_line_rt.anchoredPosition.x + 1000.0f*map_width_rate; //1000は10Mを100分の１にしたもの

		// The wall is centred half its width plus 64 beyond the field end, so its near edge sits
		// 64 units past the spawn point. For example, a 256-wide wall with a field end of 2500 is
		// centred at 2692.
		wall_rt.anchoredPosition = new Vector2(main_width + wall_rt.sizeDelta.x/2 + 64, wall_rt.anchoredPosition.y);
		WallInit(1);

		//レーダーマップ初期化
		rader_map = new RaderMap();
		// This must follow the wall placement, because the radar width is the wall's x minus the
		// dead line's x plus 64, with a fixed height of 600.
		rader_map.Init(rader_gage_rt, new Vector2(this.wall_rt.anchoredPosition.x - this.dead_line_rt.anchoredPosition.x + 64, 600.0f));
		ActiveRader(false);

		//ボスHPゲージUI初期化
		SetVisibleBossHpGage( false );

		//宝箱初期化
		ChestManager.Instance.Init(chest_list_rt);

		//スプリットカメラ初期化
		split_camera = new SplitCamera();
		split_camera.Init(cam_a, cam_b, 0.33f, cam_separator_rt);
		// Both views get the field end as their X limit, and SetCameraPosMax later moves each
		// camera to exactly this x.
		split_camera.SetCamLimitX(0, dead_line_rt.anchoredPosition.x + 1000.0f * map_width_rate);
		split_camera.SetCamLimitX(1, dead_line_rt.anchoredPosition.x + 1000.0f * map_width_rate);
		
		//バトルキャラマネージャ初期化
		if(bc_manager == null)
		{
			// The manager is created only once. A second Initialize on the same object keeps the
			// existing manager and does not call its Initialize again.
			bc_manager = new BattleCharaManager();
            bc_manager.Initialize(wall_rt, boss_list_rt, guide_list_rt, chara_list_rt, hp_gage_list_rt, lines_list_rt, start_line_rt, dead_line_rt, effect_rt, attribute_list_rt);
		}

		//formation
		battle_players = i_battle_players;
		// SetFormation needs bc_manager, and the radar loop below needs the servants that
		// SetFormation makes, so this order must hold.
		SetFormation( battle_players );
        
		//レーダーにサーバント情報追加
		for (int i = 0; i < battle_players.Length; ++i)
		{
			// Slots with no player, or with character_id 0, get no radar mark. Every other slot
			// must have a servant from SetFormation, because the result of FindServentFromIdx is
			// used directly.
			if (battle_players[i] != null && battle_players[i].character_id != 0)
			{
				//サーバントマーク作る（引数は従者インデックス）
				this.rader_map.MakeServentMark(i, bc_manager.FindServentFromIdx(i).GetAttribute());
			}
		}

		//エフェクトマネージャ初期化
		EffectManager.GetInstance().Init( sorting_canvas );


		//-----------------------------------------
		is_start = false;
		is_gameover = false;
		is_wave_clear = false;
		is_tap_enabled = false;
		// The camera starts in free mode with a zero counter, so after 90 idle frames UpdateCamera
		// hands camera 1 to an enemy or to the boss.
		is_cam_free = true;
		cam_free_cnt = 0;
		is_cam_scroll = false;

		//ゲームオーバーバックアップ情報の解放
		ReleaseBackupGameOverInfo();
	}


	//メトラインを作成して数値も入れる
	public void MakeMetreLine(RectTransform parent_rt, int value, Vector2 start_pos)
	{
		//メトプレハブを取得
		var obj = Resources.Load( "Prefab/MetreLine" ) as GameObject;
		//メトプレハブをインスタンス化
		var new_obj = MonoBehaviour.Instantiate(obj);

		RectTransform new_obj_rt = new_obj.GetComponent<RectTransform>();
		FontManager font_mana = new_obj.GetComponent<FontManager>();

		//ここは文字フォントのやつを取得
		RectTransform child_meter_rt = null;
		// Finds the Content child that holds the digit objects. If the prefab has none, the digits
		// keep whatever layout FontManager gives them.
		foreach (var rt in new_obj_rt.GetComponentsInChildren<RectTransform>())
		{
			if (rt.gameObject.name == "Content")
			{
				child_meter_rt = rt;
				break;
			}
		}

		// With worldPositionStays false, the prefab keeps its local layout under the lane root.
		new_obj_rt.SetParent(parent_rt, false);
		// Names are zero-padded to three digits, so 10 becomes 010MLine.
		new_obj.name = string.Format("{0:000}MLine", value);

		//全体位置変更
		new_obj_rt.anchoredPosition = new Vector2(start_pos.x + 20*value, start_pos.y);

		//文字
		font_mana.Initialize(value, 52, Vector2.zero, FontManager.DispState.RIGHT);
		font_mana.SetFontColor(1);
		// Format 00 pads one-digit values only. Markers here run from 10 to 200, so the label
		// always has two or three digits.
		font_mana.SetFigureString(string.Format("{0:00}", value));

		//文字位置調整
		int obj_sum = 0;
		int pos_sum = 0;
		if(child_meter_rt != null)
		{
			//文字の長さ総数を計算
			foreach (var rt in child_meter_rt.GetComponentsInChildren<RectTransform>())
			{
				if (rt.gameObject.name != "Content")
				{
					// Counts every descendant of Content except Content itself, so it counts digit
					// objects at any depth.
					obj_sum++;
				}
			}

			//文字の位置調整
			foreach (var rt in child_meter_rt.GetComponentsInChildren<RectTransform>())
			{
				if (rt.gameObject.name != "Content")
				{
					// Digits are laid out left to right, each offset by its own width times its
					// position in order.
					rt.anchoredPosition = new Vector2(rt.sizeDelta.x * pos_sum, 0);
			
					//文字数が2を越えたら左にずらす
					if( obj_sum > 2 )
					{
						// With more than two digits, each one shifts left by one width. For 150,
						// the offsets 0, w and 2w become -w, 0 and w.
						rt.anchoredPosition = rt.anchoredPosition + new Vector2(-rt.sizeDelta.x, 0);
					}

					++pos_sum;
				}
			}
		}
	}
	/// <summary>
	/// バトルマネージャの解放
	/// </summary>
	public void Release()
	{
		//エフェクトマネージャの解放
		EffectManager.GetInstance().Release();

		//宝箱解放
		ChestManager.ReleaseInstance();

		//レーダーマップ解放
		if( rader_map != null )
		{
			rader_map.Release();
			rader_map = null;
		}

		//バトルキャラマネージャ解放
		if(bc_manager != null)
		{
			bc_manager.Release();
			bc_manager = null;
		}

		if(split_camera != null)
		{
			// split_camera is static, so clearing it here clears it for every instance.
			split_camera.Release();
			split_camera = null;
		}
	}
	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		//タップオブジェクト
		TapObject tap_obj = null;
		//敵オブジェクト
		BattleEnemy enemy = null;
		//鯖オブジェクト
		BattleServent servent = null;
		//ボスオブジェクト
        BattleBoss boss = null;

		//更新前のカメラ
		UpdateCamera();

		// UpdateCamera runs before this check, so after a game over the camera still moves while
		// chests, characters, spawning, radar and input stop.
		if (is_gameover)
			return;

		//宝箱の更新
		ChestManager.Instance.Update();

		//いるかどうか
		if(bc_manager != null)
		{
			// Characters update every frame once a manager exists, even before Start or after
			// Stop. Only spawning and the win and loss checks below wait for is_start.
			bc_manager.Update();

			//バトル更新始まっていたら
			if(is_start)
			{
				//敵の出現処理
				if( !is_boss_battle )
				{
					// Timed spawns happen only outside boss battles. frameCount is advanced after
					// the spawn check, so a row with start_frame N spawns on the Update where
					// frameCount equals N.
					MakeEnemyAppear();
					
					++frameCount;
				}

				//死亡判定
				if( bc_manager.GetOverLineEnemy( dead_line_rt.anchoredPosition.x ) != null )
				{
					//タップ情報削除
					ClearTapInfo();

					// Any enemy past the dead line's x ends the battle at once. is_gameover then
					// makes later Updates return right after the camera update.
					is_gameover = true;

					return;
				}

				//ウェーブグリア判定
				if( !is_boss_battle )
				{
					//ウェーブクリア判定
					if( !is_wave_clear ) 
					{
						bool clear_flag = false;

						// Ends up as the wave_condition of the last matching row checked, which is
						// the number of enemies allowed to remain for a clear.
						int count = 0;

						//1) 敵の総数が全て倒されたか
						if( mstBattleWave != null )
						{
							bool flag = true;

							// A clear needs every row of the current wave to have a start_frame
							// below frameCount, meaning all timed spawns are done, and no more
							// enemies left than wave_condition. For example, rows at frames 0, 120
							// and 300 with condition 0 clear only once frameCount exceeds 300 and
							// the last enemy is gone.
							foreach (var c in mstBattleWave)
							{
								if (c.wave_no == waveNo)
								{
									count = c.wave_condition;
									if (frameCount <= c.start_frame)
									{
										flag = false;
										break;
									}
								}
							}

							if (flag == true && bc_manager.GetEnemyNum() <= count)
							{
								clear_flag = true;
							}
						}

						if( clear_flag )
						{
							//タップ情報クリア
							ClearTapInfo();

							//カメラ移動をサーバントの最後方固定に
							split_camera.SetMoveMode( 1, SplitCamera.MoveMode.TARGET_INERTIA, bc_manager.GetLastXServent() );

							// Returning here skips the radar and input for this frame.
							// is_wave_clear also blocks input in later frames until a reset clears
							// it.
							is_wave_clear = true;

							//サーバントのスタート位置への移動の開始
							bc_manager.ForceServentHome();

							return;
						}
					}

				}
				else
				{
					if( !is_boss_dead_move_cam )
					{
						// The boss is always looked up at index 0 in this class.
						BattleBoss b = bc_manager.FindBossFromIdx( 0 );
						if( b.GetState() == BattleCharaBase.State.DIE )
						{
							// Both camera views are sent 100 units past the dying boss. This
							// happens once, because is_boss_dead_move_cam latches.
							split_camera.SetMoveModeToInertiaPos( 0, b.GetPos() + new Vector2( 100, 0 ) );
							split_camera.SetMoveModeToInertiaPos( 1, b.GetPos() + new Vector2( 100, 0 ) );

							is_boss_dead_move_cam = true;
						}
					}

					//勝利演出へ移行
					if( !is_wave_clear && bc_manager.FindBossFromIdx(0) == null )
					{
						//タップ情報削除
						ClearTapInfo();

						//戦闘クリアフラグ
						is_wave_clear = true;
						//サーバントのスタート位置への移動の開始
						bc_manager.ForceServentHome();
					}

					//ボスHPゲージ更新
					UpdateBossHpGage();

				}
			}

			//レーダー更新
			UpdateRader();
		}

		// Input is handled only while taps are enabled and the wave is not cleared.
		if(is_tap_enabled && !is_wave_clear)
		{
			//リセット
			is_scroll_button = false;
			//移動中はスクロールのボタンは反応しない
			if(!is_cam_scroll || Input.GetMouseButtonDown(0))
			{
				//カメラスクロールボタン判定
				if(Input.GetMouseButtonDown(0) || Input.GetMouseButton(0))
				{
					// Holding a scroll button moves camera 1 by 20 units per frame and stops any
					// drag or inertia. is_scroll_button then skips the tap and drag handling below
					// for this frame.
					for(int i=0; i<this.scroll_button.Length; i++)
					{
						if(scroll_button[i].hitCheck())
						{
							if(scroll_button[i].IsLeft())
							{
								CameraScrollLeft(1);
								is_scroll_button = true;
								is_cam_scroll = false;
								cam_free_cnt = 0;
                                this.is_inertia = false;//スクロールボタン押してたら常に止める
								this.accell_inertia.x = 0.0f;
							}
							else
							{
								CameraScrollRight(1);
								is_scroll_button = true;
								is_cam_scroll = false;
								cam_free_cnt = 0;
                                this.is_inertia = false;
                                this.accell_inertia.x = 0.0f;
							}
						}
					}
				}
			}

			if(!is_scroll_button)
			{
				//-----------------------------------------
				//タップ処理
				if(!is_tap_selecting && Input.GetMouseButtonDown(0))
				{
					//カメラの慣性停止
					is_inertia = false;
					// A new press stops any inertia scroll before deciding between selecting an
					// object and starting a drag.
					accell_inertia.x = 0.0f;
			
					//タップオブジェクト取得
					tap_obj = GetTapObject();
					// A hit selects the object and records the press point for the swipe on
					// release. A miss starts a drag scroll of camera 1 instead.
					if(tap_obj != null)
					{
						is_tap_selecting = true;
						tap_select_obj = tap_obj;
						tap_init_pos = Input.mousePosition;

						// Only servants react at press time: the pointer cursor is moved to the
						// tapped world point, keeping its own z, and shown. It then follows the
						// finger until release.
						switch(tap_select_obj.GetKeyName())
						{
							case "none":
								break;
							case "BattleCharaBase":
								BattleCharaBase bc = (BattleCharaBase)tap_select_obj;

								break;
                    		case "BattleServent":
								servent = (BattleServent)tap_select_obj;

								RectTransform point_cursor_rt = this.point_cursor_animator.GetComponent<RectTransform>();
								Vector3 a = Camera.main.ScreenToWorldPoint(Input.mousePosition);
								a.z = point_cursor_rt.position.z;
								point_cursor_rt.position = a;

								this.point_cursor_animator.gameObject.SetActive(true);

								break;
							case "BattleEnemy":
								enemy = (BattleEnemy)tap_select_obj;
								break;
							case "BattleBoss":
								boss = (BattleBoss)tap_select_obj;
								break;
							default:
								break;
						}
						// Selecting an object ends any drag scroll.
						is_cam_scroll = false;
					}
					else
					{
						// Tapping empty space returns camera 1 to NORMAL mode and marks it free.
						split_camera.SetMoveMode(1, SplitCamera.MoveMode.NORMAL, null);
						is_cam_free = true;
						is_cam_scroll = true;
						// bef_tap_pos seeds the per-frame delta of the drag, and the lock keeps
						// the scroll buttons idle while the drag lasts.
						bef_tap_pos = Input.mousePosition;
						is_scroll_button_lock = true;
					}
				}

				//カメラの慣性
				if(is_cam_scroll && is_inertia)
				{
					// The speed decays to 92.5% each frame and camera 1 moves against it, so
					// dragging right moves the camera left. A release speed of 18.5 falls to 0.1
					// or below after about 67 frames. That stops inertia and scrolling and
					// restarts the idle count.
					accell_inertia.x = accell_inertia.x*0.925f;
                            
					split_camera.AddPosX(1, (-1)*accell_inertia.x);
					
					if(-0.1f <= accell_inertia.x && accell_inertia.x <= 0.1f)
					{
						accell_inertia.x = 0.0f;
						is_inertia = false;

						cam_free_cnt = 0;
						is_cam_scroll = false;
					}
				}
                        
				//タップ終点判定
				if(Input.GetMouseButtonUp(0))
				{
					//カメラスクロール
					if(is_cam_scroll)
					{
						//スクロール慣性
						is_inertia = true;
						// The release speed is this frame's x distance from the previous frame's
						// position, scaled by 0.925. A last step of 20 pixels gives 18.5, which is
						// applied once right away.
						accell_inertia = Input.mousePosition;
						accell_inertia.x = (accell_inertia.x - bef_tap_pos.x)*0.925f;
						split_camera.AddPosX(1, (-1)*accell_inertia.x);
						is_scroll_button_lock = false;
					}
					else//オブジェクトの移動
					{
						RectTransform r;
						int move_to_line_idx = -1;
						int state = -1;

						point_cursor_animator.gameObject.SetActive(false);

						//レーンに移動する対象のタップオブジェクトがない場合はタップのみの反応
						if (tap_select_obj == null)
						{
							// With nothing selected, the release only clears the flag and returns
							// from Update.
							is_tap_selecting = false;
							return;
						}

						//流れ
						//1, 移動距離がある基準をこえたかどうか
						//2, 点から点のベクトルから方向を求める
						//3, 4方向のどれが当てはまるか

						Vector3 sub = Vector3.zero;
						float angle;
						bool flag = false;
						bool flag1 = false;

						// The gesture vector is in screen pixels from the press point. It needs 10
						// pixels to get a direction, 40 for most servant commands and 20 to send a
						// servant away.
						sub = Input.mousePosition - this.tap_init_pos;

						//1, 距離判定
						if (sub.magnitude >= 10.0f)
						{
							// Vector2.Angle gives an unsigned 0 to 180. For downward vectors it is
							// mirrored to 360 minus the angle, giving a counter-clockwise 0 to 360
							// with 0 pointing right. For example, (-30, -30) gives 135, mirrored
							// to 225, which falls in the left sector.
							angle = Vector2.Angle(new Vector2(1, 0), sub);
							if (sub.y < 0.0f)
							{
								angle = 180 + ((180) - angle);
							}

							//2, ベクトル計算
							if (angle >= 60.0f && angle < 150.0f)	//上方向
							{
								flag = true;
								// Each sector is 90 degrees: up is 60 to 150, left 150 to 240,
								// down 240 to 330, and right covers the remaining 330 to 360 and 0
								// to 60.
								state = 0;
							}
							else if (angle >= 150 && angle < 240)//左方向
							{
								flag = true;
								state = 1;
							}
							else if (angle >= 240 && angle < 330)//下方向
							{
								flag = true;
								state = 2;
							}
							else									//右方向
							{
								flag = true;
								state = 3;
							}

							//流れベクトルで先ほどの処理
							if (flag == true)
							{
								//UI外判定
								switch (tap_select_obj.GetKeyName())
								{
									case "none":							
										flag = false;
										break;
									case "BattleCharaBase":
										flag = false;
										break;
									case "BattleServent":
										servent = (BattleServent)tap_select_obj;

										//ここにサーバントの移動ごとに処理を追加する
										if( sub.magnitude >= 40.0f)
										{
											//移動直後のポイントがどこにあるか
											r = this.main_canvas.GetComponent<RectTransform>();
											// The release point is mapped into main canvas layout
											// space so it can be compared with the lanes'
											// anchoredPosition. The steps are: the world point
											// from the tapped half's camera, minus the canvas
											// offset, divided by its scale, plus half its size.
											Vector2 pos = r.anchoredPosition;
											//起動直後のポイントを取る
                                            pos.x = this.ConvTapPosToCameraPos(Input.mousePosition).x - r.anchoredPosition.x;
                                            pos.y = this.ConvTapPosToCameraPos(Input.mousePosition).y - r.anchoredPosition.y;

                                            //カメラの拡大，縮小
                                            pos.x /= r.localScale.x;
											pos.y /= r.localScale.y;

											pos.x += r.sizeDelta.x / 2;
											pos.y += r.sizeDelta.y / 2;

											// Lane 0 is chosen anywhere above its lower edge, and
											// lane 3 at or below its upper edge. Lanes 1 and 2
											// need the point inside their bands, and a point
											// between bands leaves -1. For example, lane 1 at y
											// 300 with height 100 takes points above 250 and up to
											// 350.
											if (pos.y > this.lines_list_rt[0].anchoredPosition.y - this.lines_list_rt[0].sizeDelta.y / 2)
                                            {
												move_to_line_idx = 0;
											}
                                            else if(this.lines_list_rt[3].anchoredPosition.y + this.lines_list_rt[3].sizeDelta.y / 2 >= pos.y)
                                            {
												move_to_line_idx = 3;
											}
                                            else
                                            {
                                                if (this.lines_list_rt[1].anchoredPosition.y + this.lines_list_rt[1].sizeDelta.y / 2 >= pos.y && this.lines_list_rt[1].anchoredPosition.y - this.lines_list_rt[1].sizeDelta.y / 2 < pos.y)
                                                {
													move_to_line_idx = 1;
												}
												else if (this.lines_list_rt[2].anchoredPosition.y + this.lines_list_rt[2].sizeDelta.y / 2 >= pos.y && this.lines_list_rt[2].anchoredPosition.y - this.lines_list_rt[2].sizeDelta.y / 2 < pos.y)
                                                {
													move_to_line_idx = 2;
												}
											}
										}

										//上方向(レーン上移動)
										if (state == 0)
										{
											// An upward swipe only moves the servant to a lane
											// with a lower index than its current one. A downward
											// swipe only moves it to a higher one.
											if ( sub.magnitude >= 40.0f && servent.GetLineIdx() > move_to_line_idx )
											{
												bc_manager.ServentLineChange(servent.GetIdx(), move_to_line_idx);
											}
										}
                                        //左方向
                                        else if (state == 1)
                                        {
											//送り戻し処理
											if (servent.GetPos().x <= this.start_line_rt.anchoredPosition.x)
											{
                                                // At or behind the start line, a 20-pixel left swipe
                                                // makes the servant leave. In front of the line, a
                                                // 40-pixel swipe sends it home instead.
                                                if (sub.magnitude >= 20.0f)
                                                {
													servent.Leave();
												}
											}
											else if(sub.magnitude >= 40.0f)//スタートラインを超えるならスタートラインで止まって
											{
												servent.Home();
											}

										}
                                        //下方向(レーン上移動)
                                        else if (state == 2)
                                        {
											if (sub.magnitude >= 40.0f && servent.GetLineIdx() < move_to_line_idx)
											{
												bc_manager.ServentLineChange(servent.GetIdx(), move_to_line_idx);
											}
										}
										//右方向
										else if(state == 3)
                                        {
											if (sub.magnitude >= 40.0f)
											{
												// A rightward swipe of 40 pixels orders the servant
												// forward.
												bc_manager.ServentGo(servent.GetIdx());
											}
										}
										break;
									case "BattleEnemy":
										flag = false;
										break;
									case "BattleBoss":
										flag = false;
										break;
									default:
										flag = false;
										break;
								}
							}
						}


						//ワールド上のレイで拾えなかった場合
						if (!flag)
						{
							flag1 = false;


							//レイで判定
							tap_obj = GetTapObject();
							// When no servant command applied, the release point is ray-checked
							// again. flag1 records whether the press and the release hit the same
							// object.
							if (tap_obj != null && tap_obj == tap_select_obj)
							{
								flag1 = true;
							}
						}

						// The selection always ends on release, whether or not a command was
						// issued.
						is_tap_selecting = false;
						tap_select_obj = null;
					}
				}
				else if(Input.GetMouseButton(0))
				{
					//カメラスクロール
					if(is_cam_scroll)
					{
						// During a drag, camera 1 moves by minus this frame's x delta, so the
						// content follows the finger.
						Vector2 a = Input.mousePosition;
						a -= bef_tap_pos;
						bef_tap_pos = Input.mousePosition;
 	                
						split_camera.AddPosX(1, -a.x);
					}
					else if(this.point_cursor_animator.gameObject.activeSelf)
					{
						RectTransform point_cursor_rt = this.point_cursor_animator.GetComponent<RectTransform>();

						Vector3 a = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                        a.z = point_cursor_rt.position.z;
                        point_cursor_rt.position = a;
					}
				}
			}
		}


	}

	/// <summary>
	/// スクロールボタン押した
	/// 外部でも使用するためstaticメソッド
	/// </summary>
    static public void ScrollButtonPush()
    {
		// Static so that other scripts can set it without this instance. Update clears it at the
		// start of its input step each frame.
		is_scroll_button = true;
    }

	/// <summary>
	/// タップオブジェクト情報クリア
	/// </summary>
	public void ClearTapInfo()
	{
		// Ends any selection and hides the pointer. It is called on game over and on wave clear so
		// that a pending swipe cannot act afterwards.
		is_tap_selecting = false;
		tap_select_obj = null;

		//ポインターの解除
		if(this.point_cursor_animator != null)
		{
			this.point_cursor_animator.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// カメラの更新
	/// </summary>
	public void UpdateCamera()
	{
		BattleCharaBase cam_target_chara = null;

		if(split_camera != null)
		{
			// Priority order: a pending move to the enemy line, then a drag scroll, which leaves
			// the camera alone, then free mode, then target following.
			if( this.is_cam_move_enemy_line )
			{
				// The flag drops as soon as camera 1 leaves TARGET_INERTIA_POS mode, which is how
				// the requested move is detected as finished.
				if( split_camera.GetMoveMode( 1 ) != SplitCamera.MoveMode.TARGET_INERTIA_POS )
				{
					this.is_cam_move_enemy_line = false;
				}
			}
			else if( this.is_cam_scroll )
			{
			}
			//カメラが自由移動中なら
			else if(is_cam_free)
			{
				//かつカメラスクロール中じゃなかったら
				if(!is_cam_scroll)
				{
					//特定のフレーム分動いていなかったら
					if(cam_free_cnt >= 90)
					{
						//一番足の早い敵にずれ移動
						if( !this.is_boss_battle )
                        {
							// After 90 idle frames, camera 1 follows the fastest enemy, or in boss
							// battles the boss with a -250 x offset. If no target exists, the
							// counter keeps rising and the check repeats every frame.
							cam_target_chara = bc_manager.FindFastMoveEnemy();
						}
						else
                        {
							cam_target_chara = bc_manager.FindBossFromIdx( 0 );
							SetCameraPosOffsetX( 1, -250 );
						}

						if (cam_target_chara != null)
						{
							split_camera.SetMoveMode(1, SplitCamera.MoveMode.TARGET_INERTIA, cam_target_chara);
							
							// The counter is reset and then incremented below, so it reads 1 after
							// a switch.
							cam_free_cnt = 0;
							is_cam_free = false;
						}
					}

					cam_free_cnt++;
				}
			}
			//カメラがターゲット追従中なら
			else
			{
				// A servant target is kept for 90 frames before the camera moves on to the enemy
				// side. Any other target is replaced every frame by the current fastest enemy or
				// by the boss.
				cam_target_chara = split_camera.GetCameraTarget(1);

				//待機中なら仲間を探す
				if(cam_target_chara is BattleServent)
				{
		            //特定のフレーム分動かなかったら敵にずれ移動
					if(cam_free_cnt >= 90)
					{
						//一番足の早い敵にずれ移動
						if( !this.is_boss_battle )
                        {
                            cam_target_chara = bc_manager.FindFastMoveEnemy();
                        }
                        else
                        {
							cam_target_chara = bc_manager.FindBossFromIdx( 0 );
							SetCameraPosOffsetX( 1, -250 );
						}
						

						if (cam_target_chara != null)
						{
							split_camera.SetMoveMode(1, SplitCamera.MoveMode.TARGET_INERTIA, cam_target_chara);
							
							cam_free_cnt = 0;
							is_cam_free = false;
						}
					}

					cam_free_cnt++;
				}
				//待機中じゃ無かったら最後尾更新
				else
				{
					//管理分割判定
					if( !this.is_boss_battle )
					{
						cam_target_chara = bc_manager.FindFastMoveEnemy();
					}
					else
					{
						cam_target_chara = bc_manager.FindBossFromIdx( 0 );
					}

					//敵が検知されているなら足の最も速いキャラを更新
					if (cam_target_chara != null)
					{
						split_camera.SetCameraTarget(1, cam_target_chara);
					}
				}

				
			}

			// Runs on every call after the mode and target changes above, whichever branch was
			// taken.
			split_camera.Update();
		}
    }

	/// <summary>
	/// カメラのターゲットをサーバントに設定
	/// </summary>
	/// <param name="idx">サーバントのインデックス</param>
	public void SetTargetServent(int idx)
	{
		if(split_camera == null)
			return;

		BattleServent servent = bc_manager.FindServentFromIdx(idx);
		if(servent == null)
			return;

		// Resetting the counter gives the servant 90 frames of focus before UpdateCamera switches
		// to an enemy.
		split_camera.SetMoveMode(1, SplitCamera.MoveMode.TARGET_INERTIA, servent);
		cam_free_cnt = 0;
	}

	/// <summary>
	/// 戦闘開始
	/// </summary>
	/// <param name="is_boss">ボスバトルかどうか</param>
	public void Start(bool is_boss)
	{
		is_start = true;
		// Boss mode is fixed here and read by Update, UpdateCamera and BackupGameOverInfo.
		is_boss_battle = is_boss;

		if( !is_boss_battle )
		{
			bc_manager.EndBossBattle();
		}
		else
		{
			bc_manager.StartBossBattle();
			// The boss at index 0 must already exist, since its action is started without a null
			// check.
			bc_manager.FindBossFromIdx( 0 ).StartBossAction();
		}

		bc_manager.ReStartBattleChara();

		//表示中のサーバントのガイドを再生
		for( int i = 0; i < 4; i++ )
		{
			// Guides play only for the servant slots among the four that exist and are visible.
			BattleServent s = bc_manager.FindServentFromIdx( i );
			if( s != null && s.IsVisible() )
			{
				s.GuidePlayActive();
			}
		}
	}

	/// <summary>
	/// 戦闘停止
	/// </summary>
	public void Stop()
	{
		// Only pauses spawning and the clear and defeat checks in Update. Characters, camera and
		// input keep updating.
		is_start = false;
	}

	public bool IsStart()
	{
		return is_start;
	}

	public bool IsBossBattle()
	{
		return is_boss_battle;
	}

	public bool IsGameOver()
	{
		return is_gameover;
	}

	public bool IsWaveClear()
	{
		return is_wave_clear;
	}


	/// <summary>
	/// タップを解除させる
	/// </summary>
	public void TapEnabled(bool enabled)
	{
		// Any call drops the selection and the press point, so a swipe started before the call
		// cannot complete after it.
		is_tap_selecting = false;
		tap_init_pos = Vector2.zero;
		tap_select_obj = null;
		is_tap_enabled = enabled;
	}

	/// <summary>
	/// タップが今有効かどうか
	/// </summary>
	/// <returns>true:有効(ゲーム中) false:無効(メニュー表示中)</returns>
	public bool IsTapEnabled()
	{
		return is_tap_enabled;
	}

	/// <summary>
	/// カメラを左に
	/// </summary>
	/// <param name="cam_idx">カメラを動かしたものが右側か左側か</param>
	private void CameraScrollLeft(int cam_idx)
	{
		//プレイヤー判定
		if( cam_idx < 0 || 1 < cam_idx )
			return;

        //特例(じゃないとdown,up,(カウンター消去を4往復分)が起きてくれない)
        if(!is_scroll_button_lock)
        {
            // Skipped while a drag scroll holds the lock. Otherwise camera cam_idx goes to NORMAL
            // free mode, moves 20 units per call, and the idle count restarts.
            is_cam_free = true;
            cam_free_cnt = 0;
            split_camera.SetMoveMode(cam_idx, SplitCamera.MoveMode.NORMAL, null);            
            split_camera.AddPosX(cam_idx, -20);

        }
	}

	/// <summary>
	/// カメラを右に
	/// </summary>
	/// <param name="cam_idx">カメラを動かしたのが右かひだりか</param>
	private void CameraScrollRight(int cam_idx)
	{
        //プレイヤー判定
		if( cam_idx < 0 || 1 < cam_idx )
			return;

        //特例(じゃないとdown,up,(カウンター消去を4往復分)が起きてくれない)
		if(!is_scroll_button_lock) 
        {
            is_cam_free = true;
            cam_free_cnt = 0;
			split_camera.SetMoveMode(cam_idx, SplitCamera.MoveMode.NORMAL, null);
			split_camera.AddPosX(cam_idx, 20);

		}
	}

	/// <summary>
	/// カメラ位置が最大位置に
	/// </summary>
	public void SetCameraPosMax()
	{
		// Both cameras leave any target mode first so that following cannot override the new
		// position. Each camera keeps its y.
		split_camera.SetMoveMode( 0, SplitCamera.MoveMode.NORMAL, null );
		split_camera.SetMoveMode(1, SplitCamera.MoveMode.NORMAL, null);
		split_camera.SetPos(1, new Vector2(split_camera.GetCamLimitX(1), split_camera.GetPosY(1)));
		split_camera.SetPos( 0, new Vector2( split_camera.GetCamLimitX( 0 ), split_camera.GetPosY( 0 ) ) );
	}

	/// <summary>
	/// カメラを2Fエネミー上段へ
	/// </summary>
	public void StartCameraMoveToEnemyLine()
	{
		// The target is the spawn x at the lower edge of lane 1, the same point where enemies on
		// that lane are created.
		split_camera.SetMoveModeToInertiaPos (1, new Vector2(this.dead_line_rt.anchoredPosition.x + 1000.0f*this.map_width_rate, lines_list_rt[1].anchoredPosition.y - lines_list_rt[1].sizeDelta.y / 2));
		is_cam_move_enemy_line = true;
    }

	public bool IsCameraMoveToEnemyLine()
	{
		return is_cam_move_enemy_line;
	}

	//カメラを1Fサーバント上段へ
	public void StartCameraMoveToServentLine()
	{
		// Camera 0 goes to the start line's x at the same lane 1 height.
		split_camera.SetMoveModeToInertiaPos(0, new Vector2(start_line_rt.anchoredPosition.x, lines_list_rt[1].anchoredPosition.y - lines_list_rt[1].sizeDelta.y / 2));
		is_cam_move_servent_line = true;
	}

	public bool IsCameraMoveToServentLine()
	{
		return is_cam_move_servent_line;
	}
	/// <summary>
	/// カメラのX位置をオフセット
	/// </summary>
	/// <param name="idx">カメラのインデックス</param>
	/// <param name="x">X方向移動量</param>
	public void SetCameraPosOffsetX(int idx, float x)
    {
		split_camera.SetPosOffsetX(idx, x);
    }

	public void SetCameraPosOffsetY(int idx, float y)
	{
		split_camera.SetPosOffsetY(idx, y);
	}

	public void WallInit(int img_idx)
	{
		// The wall sprite is loaded from Resources by a two-digit index, so index 1 loads
		// back_rock01. A missing wall or Image leaves the sprite unchanged.
		if(this.wall_rt == null)
		{
			return;
		}
		Image wall_image = this.wall_rt.GetComponent<Image>();
		if(wall_image == null)
		{
			return;
		}

		wall_image.sprite = Resources.Load<Sprite>(string.Format("images/Defence/Rock/back_rock{0:00}",img_idx));//Resourcesの後のImageは大文字小文字の違い
	}

	public void WallBreak(int img_idx)
    {
		if (this.wall_rt == null)
		{
			return;
		}
		Image wall_image = this.wall_rt.GetComponent<Image>();
        if (wall_image == null)
        {
			return;
		}

		// Loads the _break variant of the same index, so index 1 loads back_rock01_break.
		wall_image.sprite = Resources.Load<Sprite>(string.Format("images/Defence/Rock/back_rock{0:00}_break", img_idx));
	}


	/// <summary>
	/// フォーメーション設定
	/// </summary>
	/// <param name="i_battle_players">バトルメンバー</param>
	public void SetFormation(DataBase.UsrPlayer[] i_battle_players)
	{	
		if(i_battle_players == null)
			return;

		battle_players = i_battle_players;

		// Each slot is released before it is rebuilt, so a null entry or an unknown character
		// leaves that slot empty.
		for (int i = 0; i < battle_players.Length; i++)
		{
			bc_manager.ReleaseServentFromIdx( i );

			if (battle_players[i] != null)
			{
				DataBase.MstCharacter c = Parameter.Instance.GetCharacter(battle_players[i].character_id);
				if (c != null)
				{
					//MstCharacter.typeはattr_fire,attr_water,attr_wood
					//attrNameTblは"fire","water","wood"
					//敵と項目が違うので改善した結果がこれ
					int attribute = System.Array.IndexOf( Define.attrNameTbl, c.type ) + 1;
					// IndexOf returns -1 when the type is not in the table, so the attribute is 0
					// for no match and 1-based otherwise.
					bc_manager.MakeServent( battle_players[i], i, attribute, i );
				}
			}
		}
	}

	/// <summary>
	/// 戦闘前準備時にプレイヤーの変更を行った時
	/// </summary>
	/// <param name="i_battle_player">変更したプレイヤー</param>
	/// <param name="idx">プレイヤー番号</param>
	public void SetFormation(DataBase.UsrPlayer i_battle_player, int idx)
	{
		//プレイヤーがなしだったら
		if (i_battle_player == null)
			return;

		// Accepts only slots 0 to 3. A null player returns before the release, so the old servant
		// stays.
		if (idx < 0 || 3 < idx)
			return;

		//一旦解放してから入れ替える
		bc_manager.ReleaseServentFromIdx(idx);

		DataBase.MstCharacter c = Parameter.Instance.GetCharacter(i_battle_player.character_id);
		if (c != null)
		{
			int attribute = System.Array.IndexOf( Define.attrNameTbl, c.type ) + 1;
			bc_manager.MakeServent(i_battle_player, idx, attribute, idx);
		}
	}

	/// <summary>
	/// サーバントのリーブ情報取得
	/// </summary>
	/// <returns>出撃可能なサーバント配列</returns>
    public BattleServent[] GetLeaveServentArray()
    {
		// The result keeps slot positions: entry i holds servant i only when it is in LEAVE state
		// and IsLeave is true, and is null otherwise.
		BattleServent[] s = new BattleServent[4];

        for (int i=0; i<s.Length; i++)
        {
            BattleServent tmp = bc_manager.FindServentFromIdx(i);

			if(tmp == null)
				continue;

			if (tmp.GetState() == BattleCharaBase.State.LEAVE && tmp.IsLeave())
			{
				s[i] = tmp;
			}
        }

		return s;
    }

    /// <summary>
    /// リスポーンに必要な処理
    /// </summary>
    /// <param name="id">プレイヤーID</param>
	public void ResetServent(int id)
    {
		bc_manager.ResetServent(id);
    }

	/// <summary>
	/// サーバントの死亡情報取得
	/// </summary>
	/// <returns>リスポーン可能な死亡状態のサーバント情報一覧</returns>
	public int[] GetDeathServentIdArray()
	{
		return bc_manager.GetDeathServentIdArray();
	}

    /// <summary>
    /// 鯖の出現
    /// </summary>
    /// <param name="idx">サーバントのインデックス</param>
   public void ServentAppear(int idx)
    {
		bc_manager.ServentAppear(idx);
    }

	/// <summary>
	/// 出撃すべき鯖で一番先頭にいる鯖のオブジェクトを選ぶ
	/// </summary>
	/// <returns>最も先頭にいる鯖</returns>
	public BattleServent GetFirstAppearServent()
	{
		return bc_manager.GetFirstAppearServent();
	}

	/// <summary>
	/// 戦闘終了後帰宅すべき鯖で一番先頭にいる鯖のオブジェクトを選ぶ
	/// </summary>
	/// <returns>最も先頭にいる鯖</returns>
	public BattleServent GetFirstGoServent()
	{
		return bc_manager.GetFirstGoServent();
	}


    /// <summary>
    /// 出撃すべき鯖で一番先頭にいる鯖のオブジェクトを選ぶ
    /// </summary>
    /// <returns>最も先頭にいる鯖</returns>
    public BattleServent GetFirstBattleStartServent()
	{
		return bc_manager.GetFirstBattleStartServent();
	}

	/// <summary>
	/// サーバント達をスタート地点に強制送還
	/// </summary>
	public void ForceGoHome()
	{
		bc_manager.ForceServentHome();
	}

	/// <summary>
	/// サーバント達がスタート地点に戻ったかどうかを確認
	/// </summary>
	/// <returns>true:戻った,false:戻ってない</returns>
	public bool IsServentGoHome()
	{
		// Reports true only after a wave clear, so a go-home started by ForceGoHome alone is not
		// seen here.
		if(is_wave_clear)
		{
			if(bc_manager.IsForceGoHome())
			{
				return true;
			}
		}

		return false;
	}

    //初期フォーメーションを作る
    public void MakeEnemyFormation(int wave_no)
    {
		//null判定終わってるのでいらない気がする
        if (this.bc_manager == null)
            return;

        // idx is the row's position in the whole wave table, across all waves. It serves as both
        // the battleWaveStatus slot and the enemy index.
        int idx = 0;

        foreach (var wave in mstBattleWave)
        {
            // Only rows of the given wave with start_frame 0 are made here. They go straight to
            // status 2, so MakeEnemyAppear neither spawns them nor calls EnemyAppear for them.
            if (wave.wave_no == wave_no && wave.start_frame == 0 )
            {
				//まだ敵が生成されてない場合かステージ開始から出現始まらない敵でウェーブ番号もあってる場合(元の出現条件満たさないと出ないやつ)
				if (battleWaveStatus[idx] == 0)
				{
					battleWaveStatus[idx] = 2;

					//MstBattleWave情報から作る敵情報を取得
					var e = Parameter.Instance.GetEnemyAll( wave.enemy_id );

					// Only the first entry that GetEnemyAll returns is used.
					var enemy_mst = e [ 0 ];
					if( enemy_mst == null )
						continue;

					// Rows whose enemy has an enemy_id of 0 or less are marked done without
					// creating an enemy.
					if(enemy_mst.enemy_id > 0)
					{
                        //バトルキャラマネージャ経由で生成
                        var bchara = bc_manager.MakeEnemy(enemy_mst, waveNo, idx, wave.line_no - 1, new Vector3(dead_line_rt.anchoredPosition.x + 1000.0f * map_width_rate, lines_list_rt[wave.line_no-1].anchoredPosition.y - lines_list_rt[wave.line_no-1].sizeDelta.y / 2));
						
                        //レーダーマップにマークを追加
                        rader_map.MakeEnemyMark(bc_manager.FindEnemyFromIdx(idx));
					}
				}
            }
            ++idx;
        }

        // Timed spawns count from this call, in frames that Update counts once the battle has
        // started.
        this.frameCount = 0;
    }

    /// <summary>
    /// 敵の出現処理作成
    /// </summary>
    public void MakeEnemyAppear()
    {
        //ウェーブとフレームカウントを取得

        if (bc_manager == null)
            return;

        var wave = this.mstBattleWave;
        int idx = 0;

		foreach (var c in wave)
		{
			if (c.wave_no == waveNo)
			{
				//敵が生成されていないなら
				if (this.battleWaveStatus[idx] == 0)
				{
					//出現フレーム
					if (c.start_frame == this.frameCount)
					{
						// Spawning happens in two steps. The status becomes 1 once the enemy is
						// made at its start frame, and 2 when the manager reports it initialized
						// and EnemyAppear is called, which may take later frames.
						this.battleWaveStatus[idx] = 1;

                        //MstBattleWave情報から作る敵情報を取得
                        var enemy_mst = Parameter.Instance.GetEnemy( c.enemy_id );
						if( enemy_mst == null )
							continue;

						if (enemy_mst.enemy_id > 0)
                        {
                            // The spawn point is the field end on the row's lane. line_no is
                            // 1-based, so line_no 2 uses lines_list_rt[1] at its lower edge.
                            var bchara = bc_manager.MakeEnemy(enemy_mst, this.waveNo, idx, c.line_no - 1, new Vector3(this.dead_line_rt.anchoredPosition.x + 1000.0f * this.map_width_rate, this.lines_list_rt[c.line_no - 1].anchoredPosition.y - this.lines_list_rt[c.line_no - 1].sizeDelta.y / 2));

                            //レーダーマップにマークを追加
                            rader_map.MakeEnemyMark(bc_manager.FindEnemyFromIdx(idx));
                        }
					}
				}
				else if(battleWaveStatus[idx] == 1)
				{
					if( bc_manager.IsEnemyInitializedFromIdx( idx ) )
					{
						bc_manager.EnemyAppear(idx);

						battleWaveStatus[idx] = 2;
					}
				}
			}

			++idx;
		}
    }


    /// <summary>
    /// 敵のフォーメーション作成確認
    /// </summary>
    /// <returns>true:作成完了 false:作成中</returns>
    public bool IsMakeEnemyFormation()
	{
		return bc_manager.IsAllEnemyInitialized();
	}

	/// <summary>
	/// 敵出現
	/// </summary>
	/// <param name="wave_no">ウェーブ番号</param>
	public void EnemyAppear(int wave_no)
	{
		bc_manager.EnemyWaveAppear(wave_no);
	}

	/// <summary>
	/// 敵の解放
	/// </summary>
	public void ReleaseAllEnemy()
	{
		bc_manager.ReleaseAllEnemy();
	}

	/// <summary>
	/// デバッグ用 敵を全部1体ずつ減らして全滅させる
	/// </summary>
	public void DebugAllEnemyKill()
	{
		// Covers enemy indices 0 to 99. The loop below kills the boss at index 0 if one exists.
		for(int i=0; i<100; i++)
		{
			BattleEnemy b = bc_manager.FindEnemyFromIdx(i);

			if(b != null)
			{
				b.SetHp(0.0f);
				b.Die();
			}

		}

		for (int i = 0; i < 5; i++)
		{
			BattleBoss b = bc_manager.FindBossFromIdx(0);

			if(b != null)
			{
				b.SetHp(0.0f);
				b.Die();
			}
		}
	}

	/// <summary>
	/// デバッグ用 サーバントのリーダーを削除する
	/// </summary>
	public void DebugServentLeaderKill()
	{
		BattleServent s = bc_manager.FindServentFromIdx(0);

		if(s != null)
		{
			// Acts only on slot 0, and only while that servant is in GO state.
			if(s.GetState() == BattleCharaBase.State.GO)
			{
				s.SetHp(0.0f);
				s.Die();
			}
		}
	}

	/// <summary>
	/// ボス作成
	/// </summary>
    public void MakeBoss( Transform root_obj )
	{
		DataBase.MstBoss b = Parameter.Instance.GetBossAll(mst_battle_stage.boss_id)[0];
		// Uses the first boss row for the stage's boss_id and places the boss at the field end, 75
		// units above lane 2's anchor, with its effects on the top effect root.
		BattleBoss boss = bc_manager.MakeBoss(b, new Vector3(this.dead_line_rt.anchoredPosition.x + 1000.0f * this.map_width_rate, this.lines_list_rt[ 2].anchoredPosition.y + 75.0f), this.lines_list_rt, this.effect_rt[1], root_obj );

		//ゲームオーバー一回でもしたらボスのHPを復元させる
		if( this.game_over_is_boss && this.game_over_boss_hp != 0.0f )
        {
			// HP is restored only if the last game over happened in a boss battle and stored a
			// nonzero HP. ReleaseBackupGameOverInfo zeroes this value, so a fresh stage keeps the
			// boss's own HP.
			boss.SetHp( this.game_over_boss_hp );
        }

		//レーダーマップにマーク追加
			this.rader_map.MakeBossMark(boss.GetAttribute());

	}

	/// <summary>
	/// ボス作成確認
	/// </summary>
	/// <returns>true:作成完了 false:作成中</returns>
	public bool IsMakeBoss()
	{
		return bc_manager.IsAllBossInitialized();
	}

	/// <summary>
	/// ボス出現
	/// </summary>
	public void BossAppear()
	{
		bc_manager.BossAppear();
	}

	/// <summary>
	/// ボスの着地モーションが始まった事を確認する
	/// </summary>
	/// <returns>true:着地モーションが始まった false:着地モーションが始まっていない</returns>
	public bool IsBossAppearLanding()
	{
		BattleBoss b = bc_manager.FindBossFromIdx( 0 );
		if( b == null )
		{
			// No boss yet counts as not landing.
			return false;
		}

		return b.IsAppearLanding();
	}

	/// <summary>
	/// ボスHPゲージUI 表示設定.
	/// </summary>
	/// <param name="visible">表示設定</param>
	public void SetVisibleBossHpGage( bool visible )
	{
		if( this.boss_hp_gage_rt == null )
		{
			return;
		}
		this.boss_hp_gage_rt.gameObject.SetActive( visible );
	}
	
	/// <summary>
	/// ボスHPゲージUI 更新.
	/// </summary>
	public void UpdateBossHpGage()
	{
		if( this.boss_hp_gage_bar_rt == null )
		{
			return;
		}

		BattleBoss boss = this.bc_manager.FindBossFromIdx( 0 );
		if( boss == null )
		{
			return;
		}

		// The bar slides left by the missing fraction of its width, plus a fixed 1.9. Width 400 at
		// 50 of 100 HP gives -(400 - 200) - 1.9 = -201.9, and full HP gives -1.9.
		this.boss_hp_gage_bar_rt.anchoredPosition = new Vector2( -( this.boss_hp_gage_bar_rt.sizeDelta.x - ( boss.GetHp() / boss.GetHpMax() * this.boss_hp_gage_bar_rt.sizeDelta.x ) ) - 1.9f, 0.0f );
	}

	/// <summary>
	/// レーダーゲージUIの表示/非表示を設定
	/// </summary>
	/// <param name="value">true:表示　false:非表示</param>
	public void ActiveRader(bool value)
	{
		this.rader_map.SetActive( value );
	}

	/// <summary>
	/// レーダーマップ更新
	/// </summary>
	public void UpdateRader()
	{
		//マップオブジェクトなかったら
		if( rader_map == null )
			return;

		//従僕情報を取得
		Vector2[] servent_pos_ary = bc_manager.GetServentPosArray();
		bool[] servent_visible_ary = bc_manager.GetServentVisibleArray();
		float[] servent_scale_x = bc_manager.GetServentScaleXArray();

		//敵情報を取得
		BattleEnemy[] enemy_ary = bc_manager.GetExistsEnemyArray();

		//ボス情報
		BattleBoss boss = bc_manager.FindBossFromIdx(0);


		//マネージャの敵の生存チェックメソッドコール
		rader_map.CheckEnemyExists( enemy_ary );

		//マップ更新
		//従僕情報を反映
		if (servent_visible_ary != null)
		{
			// The servant arrays are indexed by slot and read up to the length of the visible
			// array. Hidden servants keep their last mark position, and a scale of 0 is not
			// applied.
			for (int i = 0; i < servent_visible_ary.Length; i++)
			{
				//マーカーの表示設定
				rader_map.SetServentMarkVisible(i, servent_visible_ary[i]);

				if (servent_visible_ary[i])
				{
					if (servent_pos_ary != null)
					{
                        //マーカーの位置を更新
                        rader_map.SetServentMarkPos(i, servent_pos_ary[i]);
					}

					if( servent_scale_x != null )
					{
						if( servent_scale_x[i] != 0.0f )
						{
							rader_map.SetServentMarkScaleX( i, servent_scale_x[i] );
						}
					}
				}
			}
		}

		//敵情報
		if (enemy_ary != null)
		{
			// Enemy marks are keyed by each enemy's own index, not its array position, and only
			// initialized enemies are touched.
			for (int i = 0; i < enemy_ary.Length; ++i)
			{
				if (enemy_ary[i].IsInitialized())
				{
					//表示非表示
					rader_map.SetEnemyMarkVisible(enemy_ary[i].GetIdx(), enemy_ary[i].IsVisible());

					if (enemy_ary[i].IsVisible())
					{
						//位置情報
						rader_map.SetEnemyMarkPos(enemy_ary[i].GetIdx(), enemy_ary[i].GetPos());
					}
				}
			}
		}

		//ボス情報
		if (boss != null && boss.IsInitialized())
		{
			//表示非表示
			rader_map.SetBossMarkVisible(boss.IsVisible());


			if (boss.IsVisible())
			{
				//位置情報
				rader_map.SetBossMarkPos(boss.GetPos());
			}
		}
	}

    /// <summary>
    /// 敵のレーダーマップ情報を消す(挑戦再開時などに)
    /// </summary>
    public void ReleaseRaderEnemyAll()
    {
        if (rader_map != null)
        {
            rader_map.ReleaseAllEnemyMark();
        }
    }

	/// <summary>
	/// ゲームオーバー時の情報をバックアップ
	/// </summary>
	/// <param name="wave_no">ウェーブ番号</param>
	public void BackupGameOverInfo(int wave_no)
	{
		//ゲームオーバーになったウェーブ番号
		game_over_wave_no = wave_no;

		//ボスバトルならそのバックアップ情報は生かさない
		game_over_is_boss = is_boss_battle;

		// Non-boss battles store one entry per live enemy: its master row, index, lane and HP.
		// Boss battles keep only the boss HP, and ResetGameOver rebuilds the battle from these.
		if( !is_boss_battle )
		{
			//ゲームオーバーになった時に残っていた敵の情報から敵を作りなおす
			BattleEnemy[] e = bc_manager.GetExistsEnemyArray();

			game_over_enemy_mst = new DataBase.MstEnemy[e.Length];
			game_over_enemy_idx = new int[e.Length];
			game_over_enemy_line = new int[e.Length];
			game_over_enemy_hp = new float[e.Length];
			for( int i = 0; i < e.Length; ++i )
			{
				game_over_enemy_mst[i] = e[i].GetMasterEnemy();
				game_over_enemy_idx[i] = e[i].GetIdx();
				game_over_enemy_line[i] = e[i].GetLineIdx();
				game_over_enemy_hp[i] = e[i].GetHp();
			}
		}
		else
		{
			BattleBoss b = bc_manager.FindBossFromIdx( 0 );

			// The boss at index 0 must still exist when this runs.
			game_over_boss_hp = b.GetHp();
		}
	}

	/// <summary>
	/// ゲームオーバー時の情報初期化
	/// </summary>
	public void ReleaseBackupGameOverInfo()
	{
		// A wave number of 0 means no backup, and ResetGameOver checks this first. A boss HP of 0
		// likewise turns off HP restore in MakeBoss.
		game_over_wave_no = 0;
		game_over_enemy_mst = null;
		game_over_enemy_idx = null;
		game_over_enemy_hp = null;

		//ボスバトル初期化
		game_over_is_boss = false;
		game_over_boss_hp = 0.0f;
	}

	/// <summary>
	/// ゲーム再開
	/// </summary>
	public void ResetGameOver()
	{
		// Nothing happens unless BackupGameOverInfo stored a nonzero wave number.
		if( this.game_over_wave_no == 0 )
		{
			return;
		}

		//エフェクトマネージャの消去
		EffectManager.GetInstance().Release();

		if( this.rader_map != null )
		{
			this.rader_map.Release();
		}

		//カメラ初期化
		if(split_camera != null)
		{
			split_camera.Release();
		}

		//バトルキャラマネージャのリセット
		if( bc_manager != null )
		{
			bc_manager.Release();
		}


		//スプリットカメラ初期化
		split_camera.Init(cam_a, cam_b, 0.33f, cam_separator_rt);
		// The same camera setup as Initialize: the same split and the field end as the limit for
		// both views.
		split_camera.SetCamLimitX(0, dead_line_rt.anchoredPosition.x + 1000.0f * map_width_rate);
		split_camera.SetCamLimitX(1, dead_line_rt.anchoredPosition.x + 1000.0f * map_width_rate);

		//レーダーマップ初期化
		this.rader_map.Init(this.rader_gage_rt, new Vector2(this.wall_rt.anchoredPosition.x - this.dead_line_rt.anchoredPosition.x + 64, 600.0f));

		ActiveRader(false);

		//バトルキャラマネージャ初期化
		bc_manager.Initialize(wall_rt, boss_list_rt, guide_list_rt, chara_list_rt, hp_gage_list_rt, lines_list_rt, start_line_rt, dead_line_rt, effect_rt, attribute_list_rt);

        //フォーメーション設定
        this.SetFormation(this.battle_players);

        //レーダーにサーバント情報追加
        for (int i = 0; i < this.battle_players.Length; ++i)
        {
            // The same radar servant setup as Initialize. It needs the servants that SetFormation
            // has just made.
            if (this.battle_players[i] != null && this.battle_players[i].character_id != 0)
            {
                //サーバントマーク作る（引数は従者インデックス）
                this.rader_map.MakeServentMark(i, bc_manager.FindServentFromIdx(i).GetAttribute());
            }
        }

		//一回でもゲームオーバーになっていたら途中からスタート
		if( !this.game_over_is_boss )
		{
			//敵作る
			for( int i = 0; i < this.game_over_enemy_mst.Length; ++i )
			{
				// Slots whose saved master row is null are skipped and not rebuilt.
				if(game_over_enemy_mst[i] == null)
				{
					continue;
				}

				if( this.game_over_enemy_mst[i].enemy_id > 0 )
				{
					//バトルキャラマネージャ経由で生成
					var bchara = this.bc_manager.MakeEnemy( this.game_over_enemy_mst[i], this.game_over_wave_no, this.game_over_enemy_idx[i], this.game_over_enemy_line[i], new Vector3( this.dead_line_rt.anchoredPosition.x + 1000.0f * this.map_width_rate, this.lines_list_rt[this.game_over_enemy_line[i]].anchoredPosition.y - this.lines_list_rt[this.game_over_enemy_line[i]].sizeDelta.y / 2) );

					//HPを復元
					bchara.SetHp( this.game_over_enemy_hp[i] );

					//レーダーマップにマークを追加
					this.rader_map.MakeEnemyMark( bchara );

					// Restored enemies are set to status 1, so MakeEnemyAppear calls EnemyAppear
					// for them once they are initialized, provided their wave is the current
					// waveNo. Rows of killed enemies keep status 2.
					this.battleWaveStatus[this.game_over_enemy_idx[i]] = 1;
				}
			}
		}
        else
        {
			//ボスのHPゲージ制御
			this.SetVisibleBossHpGage( false );
        }

		//エフェクトマネージャの初期化
		EffectManager.GetInstance().Init( sorting_canvas );

		// The wall goes back to its intact sprite.
		WallInit(1);

		//変数の初期化
		ClearTapInfo();
		is_start = false;
		is_gameover = false;
		is_wave_clear = false;
		is_tap_enabled = false;
		is_cam_free = true;
		cam_free_cnt = 0;

		//ボスバトル進捗状況初期化
		is_boss_dead_move_cam = false;

    }

	/// <summary>
	/// ゲーム再開（次のウェーブへ）
	/// </summary>
	public void ResetWave()
	{
		//エフェクトマネージャの消去
		EffectManager.GetInstance().Release();

		//カメラ初期化
		if(split_camera != null)
		{
			split_camera.Release();
		}

		//スプリットカメラ初期化
		split_camera.Init(cam_a, cam_b, 0.33f, cam_separator_rt);
		split_camera.SetCamLimitX(0, dead_line_rt.anchoredPosition.x + 1000.0f * map_width_rate);
		split_camera.SetCamLimitX(1, dead_line_rt.anchoredPosition.x + 1000.0f * map_width_rate);

		//エフェクトマネージャの初期化
		EffectManager.GetInstance().Init(sorting_canvas);

		ClearTapInfo();
		// Servants, radar marks and enemy slots are kept. frameCount restarts so that the next
		// wave's start_frame values count from zero, and the wave number itself is set separately
		// with setWaveNo.
		is_start = false;
		is_gameover = false;
		is_wave_clear = false;
		is_tap_enabled = false;
		is_cam_free = true;
		cam_free_cnt = 0;

		//フレームカウント
		this.frameCount = 0;

		//ボスバトル進捗状況初期化
		is_boss_dead_move_cam = false;
    }


    public void setWaveNo(int wave_no)
    {
		this.waveNo = wave_no;
    }

	/// <summary>
	/// 今タップされている画面が上画面か下画面か判定
	/// </summary>
	/// <param name="mouse_pos">マウスのスクリーン座標</param>
	/// <returns>0:B1F 1:B2F</returns>
	private int TapCamIndex(Vector3 mouse_pos)
	{
		// If the point's x as seen by cam_a lies left of the separator, shifted by the main canvas
		// offset, it belongs to cam_a, index 0. Everything else, including the separator line
		// itself, belongs to cam_b.
		if (cam_a.ScreenToWorldPoint(mouse_pos).x < main_canvas.GetComponent<RectTransform>().anchoredPosition.x + cam_separator_rt.position.x)
		{
			return 0;
		}

		return 1;
	}

	/// <summary>
	/// マウス引数するとカメラ座標を返してくれる用
	/// </summary>
	/// <param name="tap_pos">タップしたポジション</param>
	/// <returns>カメラ座標</returns>
	public Vector2 ConvTapPosToCameraPos(Vector3 tap_pos)
	{
		Camera cam;

		//B1に触れているか，B2に触れているかの判定
		if (TapCamIndex(tap_pos) == 0)
		{
			cam = cam_a;
		}
		else
		{
			cam = cam_b;
		}

		//スクリーン座標からワールド座標へ
		Vector2 pos;
		// Converts with the camera of the tapped half. Assigning to a Vector2 drops z.
		pos = cam.ScreenToWorldPoint(tap_pos);

		return pos;
	}

	/// <summary>
	/// タップしている画面からタップオブジェクトを取得する
	/// </summary>
	/// <returns>タップオブジェクト</returns>
	private TapObject GetTapObject()
	{
		TapObject tap_obj = null;

		//タップ
		if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
		{
			//ワールド座標を取る
			Vector2 pos = this.ConvTapPosToCameraPos(Input.mousePosition);

			//タップ判定
			tap_obj = bc_manager.GetTapObject(pos);
		}

		return tap_obj;
	
	}

	/// <summary>
	/// バトルキャラマネージャ取得
	/// </summary>
	/// <returns>バトルキャラマネージャ</returns>
	public BattleCharaManager getBattleCharaManager()
	{
		return bc_manager;
	}
}
