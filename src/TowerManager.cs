/*
 * Runs the main map's tower-building sequence as a per-frame state machine. TowerUpdate advances
 * State through idle, building a floor, saving progress, showing the remaining-floor banner,
 * episodes, the roulette ticket request and the island-clear effects, and returns true only once
 * SCENE_CHANGE is reached. A lazily created singleton holds the shared data: the tower parts under
 * t_parent, the build panel, the current island's MstMap rows, the next floor cost, and a frame
 * counter that several states reuse. Initialize must run first; MakeTowers, SetMakeLineObjects and
 * SetMakeIsland rebuild the visible tower, event markers and island, and the island must exist
 * before a build reaches the camera pan toward it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

using DataBase;


// タワー管理クラス
public class TowerManager
{
    // タワーの基準高さ
    public const float BASE_POS_Y = 650.0f;
    // タワーベースの幅
    public const float TOWER_BASE_WIDTH = 260.0f;
    // タワーベースの高さ
    public const float TOWER_BASE_HEIGHT = 166.4f;
    // タワーベースの高さ（増加時）
    public const float TOWER_ADD_BASE_Y = 746.4f;
    // 通常タワーの幅
    public const float TOWER_WIDTH = 128.0f;
    // 通常タワーの高さ
    public const float TOWER_HEIGHT = 64.0f;
    // 通常レートタワーの幅
    public const float TOWER_RATE_WIDTH = 166.4f;
    // 通常レートタワーの高さ
    public const float TOWER_RATE_HEIGHT = 83.2f;
    // 通常タワーの増加時高さ
    public const float TOWER_MARGIN_Y = 10.0f;
    // レートタワーの増加時高さ
    public const float TOWER_RATE_MARGIN_Y = 13.0f;
    // イベントトリガータワーの幅
    public const float LINE_GOAL_WIDTH = 256.0f;
    // イベントトリガータワーの高さ
    public const float LINE_GOAL_HEIGHT = 90.0f;
    // 休憩時の横線の幅
    public const float LINE_REST_WIDTH = 256.0f;
    // 休憩時の横線の高さ
    public const float LINE_REST_HEIGHT = 40.0f;

    /// <summary>
    /// States advanced by TowerUpdate; each call runs one case and moves at most one step. NONE is
    /// idle. The BUILD group builds a floor, PARAM_* saves progress and waits for the connection,
    /// and the later groups run only on the branch chosen in CAMERA_MOVE_ISLAND_END,
    /// LEAVE_FLOOR_END or CAMERA_MOVE_BACK_END.
    /// </summary>
    public enum State
    {
        NONE = 0,
        BUILD_READY,                // 開始
        BUILD_START,                // 開始チェック
        BUILD_MASK_CHANGE,          // ボタン切り替え
        BUILD_TEMOTTE_WORK,         // 手下が作業
        BUILD_TEMOTTE_END,          // 手下が作業終了
        BUILD,                      // 建設
        BUILD_END,                  // 建設終了

        PARAM_CHECK,                // パラメータ確認・更新
        PARAM_CONNECT_WAIT,         // パラメータ確認・更新
        CAMERA_MOVE_ISLAND_START,   // カメラが島まで移動開始
        CAMERA_MOVE_ISLAND,         // カメラが島まで移動
        CAMERA_MOVE_ISLAND_END,     // カメラが島まで移動終了

        LEAVE_FLOOR_START,          // 残り数表示開始
        LEAVE_FLOOR,                // 残り数表示
        LEAVE_FLOOR_END,            // 残り数表示後

        CAMERA_MOVE_BACK_START,     // カメラ連続移動_移動開始
        CAMERA_MOVE_BACK,           // カメラ連続移動_移動中
        CAMERA_MOVE_BACK_WAIT,		// カメラ連続移動_移動中待機
        CAMERA_MOVE_BACK_END,       // カメラ連続移動_移動終了

        ROULETTE_GET_START,         // ルーレット獲得開始
        ROULETTE_GET_WAIT,          // ルーレット獲得待機
        ROULETTE_GET_END,           // ルーレット獲得終了

        EPISODE_START,              // エピソード開始
        EPISODE,                    // エピソード中
        EPISODE_END,                // エピソード終了

        TEMOTTE_START,              // 家臣が梯子を降ろしてくる開始
        TEMOTTE_APPEAR,             // 家臣が梯子を降ろしてくる登場
        TEMOTTE_ACTION,             // 家臣が梯子を降ろしてくるアクション
        TEMOTTE_END,                // 家臣が梯子を降ろしてくる終了

        LAST_STAGE_ON_START,        // 島オン開始
        LAST_STAGE_ON,              // 島オン中
        LAST_STATE_ON_END,          // 島オン終了

        FIRE_WORK_START,            // 花火開始
        FIRE_WORK,                  // 花火中
        FIRE_WORK_END,              // 花火終了

        CLEAR_START,                // ゲームクリア中開始
        CLEAR,                      // ゲームクリア中
        CLEAR_END,                  // ゲームクリア中終了

        AD_WAIT,					// 広告動画見終わりまち

        SCENE_CHANGE_WAIT,          // 画面遷移待ち
        SCENE_CHANGE,               // 画面遷移
    }

    /// <summary>
    /// Marker kinds built by MakeLineObject. Each kind picks a size, a sprite path and an object
    /// name, and GetGoalHeight finds the GOAL marker by that name.
    /// </summary>
    public enum LineType
    {
        GOAL,                       // ゴールを示す
        LEFT,                       // 左の休憩
        RIGHT,                      // 右の休憩
        ROULETTE,                   // ルーレット
    }

    // パーツの親RectTransform
    private RectTransform t_parent = null;
    // 建設ボタン
    private TowerBuildPanel build_panel = null;

    /// <summary>
    /// MakeIsland creates island_rt under this parent.
    /// </summary>
    private RectTransform island_parent = null;     // 島の親RectTransform
    /// <summary>
    /// Markers from MakeLineObject, kept so ShowLines, HideLines and ReleaseLineObjectAll can reach
    /// them. They are parented to add_panel_rt rather than t_parent, so RemoveAll and SortTowers
    /// never touch them.
    /// </summary>
    private List<RectTransform> line_list = new List<RectTransform>();          // 見た目だけ
    private RectTransform add_panel_rt = null;         // イベントトリガー表示パネル
    private RectTransform leave_panel_rt = null;        // 残りタワー表示パネル
    /// <summary>
    /// The TEMOTTE_* states place, fade, move and flip this object.
    /// </summary>
    private RectTransform temotte_hashigo_rt = null;    // 家臣が梯子を降ろす所
    /// <summary>
    /// Shown at frame 15 of TEMOTTE_ACTION beside temotte_hashigo_rt, and shown again in
    /// FIRE_WORK_START.
    /// </summary>
    private RectTransform hashigo_rt = null;    // 梯子(見た目だけ)
    /// <summary>
    /// Activated when FIRE_WORK has counted 60 frames.
    /// </summary>
    private RectTransform clear_grats_rt = null;    // ゲームクリアお祝い
    /// <summary>
    /// CAMERA_MOVE_ISLAND_START reads this as the camera target, so SetMakeIsland must have run
    /// before a build gets that far.
    /// </summary>
    private RectTransform island_rt = null;         // 島

    // 状態
    private State state = State.NONE;
    // 次のタワー建設に必要な金額
    private long next_build_value = 0;
    // 前回の接続で必要な金額
    private long connect_next_build_value = 0;
    // 次の島がないかどうか
    private bool is_exit_next_island = false;
    // 最高タワー部の高さ
    private float max_height = 0.0f;
    // タワーの最大数
    private MstMap[] mm_array = null;
    // タワーの最大数
    private MstMap mm = null;
    // エピソードのはいている層
    private int[] exists_episode_array = null;
    // カジノのある層
    private int[] exists_roulette_array = null;
    // 持ってるタワーの数
    private int tower_max = 0;
    // タワーを作った数。壊さないように。
    private int maked_tower_max_idx = 0;

    // 動いているかどうか
    private bool is_exe_stop = false;

    // ゲーム介入を止めるかどうか
    private bool is_tower_control = false;

    // タワーを積み終えた時のマップID
    private int keep_map_id = 0;
    // タワーを積み終えた時の階層数
    private int keep_tower_num = 0;

    // エピソードのマスタID
    private int mst_episode_id = 0;

    // 残りタワー
    private int leave_tower_num = 0;
    // 待ち時間
    private int build_wait = 0;

    // 家臣が来る方向
    private int temotte_dir_no = 0;

    /// <summary>
    /// FIRE_WORK_START fills this with three effects in effect group 20, and CLEAR_END releases
    /// that group.
    /// </summary>
    private EffectObject[] effect_fire_work = null;
    /// <summary>
    /// One flag per firework, so each firework's sound plays only once.
    /// </summary>
    private bool[] is_effect_sound_play = null;

    // タワーを積む前
    private Vector2 cam_move_end_pos = new Vector2(0, 0);

    // 上に追加するタワーのオブジェクト
    private Tower add_tower = null;

    private TemotteBase[] build_temottes = null;

    // タワー作成に使用する手下の入り口。逆から入れるかで使用。
    private bool is_dir_reverse = false;

    /// <summary>
    /// Set to true before GetRouletteTicket is called, and set back to false only by that request's
    /// success callback; ROULETTE_GET_WAIT waits on it.
    /// </summary>
    private bool is_roulette_connect = false;
    /// <summary>
    /// Created once in ROULETTE_GET_WAIT and destroyed there once it is no longer active and
    /// enabled.
    /// </summary>
    private PopupWindow popupObject = null;

    // メイン用を参考に、シングルトンにしておく
    private static TowerManager instance = null;
    /// <summary>
    /// Created on first access with every reference null, so Initialize has to be called before
    /// TowerUpdate or any panel method.
    /// </summary>
    public static TowerManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new TowerManager();
            }

            return instance;
        }
    }

	// 通信中はtrue
	private bool is_connect = false;
	// 通信エラー中はここに入る
	private DataBase.DB_Result err_result = null;

	/// <summary>
	/// True from the start of GetRouletteTicket until its success or error callback runs.
	/// </summary>
	public bool IsConnect()		{		return is_connect;	}
	/// <summary>
	/// Null unless the error callback has run; rc is -1 when the server passed no result.
	/// </summary>
	public DataBase.DB_Result GetErrResult()		{		return err_result;	}
	/// <summary>
	/// Resets both values, so later checks of IsConnect and GetErrResult no longer report the
	/// previous request.
	/// </summary>
	public void ClearConnect()
	{
		is_connect = false;
		err_result = null;
	}

    /// <summary>
    /// タワーの初期化
    /// </summary>
    /// <param name="i_parent"></param>
    public void Initialize(RectTransform i_parent, TowerBuildPanel i_build_panel,
                            RectTransform i_island_parent, RectTransform i_add_panel_rt,
                            RectTransform i_leave_panel_rt,
                            RectTransform i_temotte_hashigo, RectTransform i_hashigo,
                            RectTransform i_clear_grats)
    {
        // The references are stored before Release runs, so Release acts on the panel just passed
        // in and empties the new t_parent.
        t_parent = i_parent;
        build_panel = i_build_panel;
        island_parent = i_island_parent;
        leave_panel_rt = i_leave_panel_rt;
        add_panel_rt = i_add_panel_rt;
        temotte_hashigo_rt = i_temotte_hashigo;
        hashigo_rt = i_hashigo;
        clear_grats_rt = i_clear_grats;

        Release();

        state = State.NONE;
        next_build_value = 0;
        connect_next_build_value = 0;
        is_exit_next_island = false;

        // Loads the current island's map rows, floor count and event floors, then computes the
        // next floor cost that the panel's Init shows. Towers, markers and the island are not
        // built here.
        UpdateMstMapInfoFromUserParameter();
        UpdateMasterInfo();

        build_panel.Init((int)next_build_value);
        build_panel.Show();

        is_roulette_connect = false;
    }

    /// <summary>
    /// 全てのパーツを管理外にして削除する
    /// </summary>
    public void Release()
    {
        if (build_panel != null)
        {
            build_panel.Release();
        }

        ReleaseIsland();
        ReleaseLineObjectAll();

        RemoveAll();
    }

    /// <summary>
    /// タワー制御
    /// </summary>
    public bool TowerUpdate()
    {
        // While ExeStop is in effect, no state advances. BUILD_READY calls ExeStart itself.
        if (is_exe_stop == true)
        {
            return false;
        }

        switch (state)
        {
            case State.NONE:
                {
                    // IsLimit is true when no map row exists for the next island. When the current
                    // island is also full, nothing is left to build, so the panel is ignored.
                    if (true == IsLimit() && true == IsBuildMax())
                    {
                        break;
                    }

                    // While the panel is charging, the camera climbs toward the top floor each
                    // frame and map scrolling stays locked. Once the charge is full, the build
                    // sequence starts.
                    if (true == build_panel.IsCharge())
                    {
                        is_tower_control = true;
                        if (SceneMain.GetInstance().IsMapScrollLock() == false)
                        {
                            SceneMain.GetInstance().MapScrollLock();
                        }

                        // The top floor's anchored position is the target that
                        // UpdateCameraMoveToTowerTop steers toward.
                        cam_move_end_pos = GetTopTowerObject().GetComponent<RectTransform>().anchoredPosition;
                        UpdateCameraMoveToTowerTop();

                        if (true == build_panel.IsMax())
                        {
                            // The panel is reset to 100, hidden and stopped, and input is
                            // disabled. CAMERA_MOVE_BACK_END, ROULETTE_GET_END or
                            // SCENE_CHANGE_WAIT turns input back on.
                            build_panel.Init(100);
                            build_panel.Hide();
                            build_panel.ExeStop();
                            Module.EventSystemActive(false);

                            state = State.BUILD_READY;
                        }
                    }
                    else
                    {
                        // With no charge, the camera eases back to the ground. Scrolling is
                        // unlocked and control is released only after the camera arrives.
                        if (UpdateCameraMoveToGround())
                        {
                            if (true == SceneMain.GetInstance().IsMapScrollLock())
                            {
                                SceneMain.GetInstance().MapScrollUnLock();
                                is_tower_control = false;
                            }
                        }
                    }
                }
                break;
            case State.BUILD_READY:
                {
                    // The floor is built only after the camera has reached the top.
                    if (UpdateCameraMoveToTowerTop())
                    {
                        // These are captured before the build, so TEMOTTE_START still knows the
                        // finished island after PARAM_CHECK has moved island_id on.
                        keep_map_id = UserParameter.Instance.GetEntry().island_id;
                        keep_tower_num = UserParameter.Instance.GetEntry().tower_num;
                        MstEventTrigger ete = null;

                        mst_episode_id = 0;
                        // Looks for a trigger on the floor about to be built (tower_num + 1) of
                        // this island; with tower_num 4, triggers with tower_no 5 match. The loop
                        // stops at the first episode (type 1) or roulette (type 2) match, so at
                        // most one of them is taken.
                        foreach (MstEventTrigger mmm in Parameter.Instance.GetEventTriggerAll())
                        {
                            if (mmm.map_id == keep_map_id
                                && mmm.tower_no == keep_tower_num + 1)
                            {
                                if (mmm.event_type == 1)        // エピソード
                                {
                                    ete = mmm;
                                    break;
                                }
                                else if (mmm.event_type == 2)   // ルーレット
                                {
                                    // CAMERA_MOVE_BACK_END reads this flag, and
                                    // GetRouletteTicket's success callback clears it.
                                    SceneMain.GetInstance().is_roulette_ticket = true;
                                    break;
                                }
                            }
                        }
                        if (ete != null)
                        {
                            mst_episode_id = ete.episode_id;
                        }

                        SceneMain.GetInstance().MainGameStop();
                        // ExeStart restarts the towers and the panel, and the panel is stopped
                        // again at once, so only the towers run during the build.
                        ExeStart();
                        build_panel.ExeStop();
                        state = State.BUILD_START;
                    }
                    break;
                }
            case State.BUILD_START:
                {
                    state = State.BUILD;
                }
                break;
            case State.BUILD:
                {
                    // The cost of the floor being built is saved before tower_num++. MakeTowers
                    // calls UpdateMasterInfo, which overwrites next_build_value with the following
                    // floor's price, and PARAM_CHECK sends this saved value.
                    connect_next_build_value = next_build_value;

                    UserParameter.Instance.GetEntry().tower_num++;

					// Rebuilds every floor up to the new tower_num, with the new floor as the
					// ceiling.
					MakeTowers();

                    state = State.BUILD_END;
				}
                break;
            case State.BUILD_END:
                {
                    state = State.PARAM_CHECK;
                }
                break;

            case State.PARAM_CHECK:
                {
                    bool end_check = false;

                    Instance.UpdateMasterInfo();
                    // tower_max and mm_array are not reloaded here, so this check still uses the
                    // floor count of the island just built.
                    if (Instance.IsBuildMax())
                    {
                        // The island is complete, so the player moves to the next island with 0
                        // floors. end_check is set only when this raises island_id_max past a
                        // previous max other than 13; from island 5 with max 5, island becomes 6,
                        // max becomes 6 and end_check is true. Once the max is 13, island_id is
                        // held at 13.
                        UserParameter.Instance.GetEntry().island_id++;
                        UserParameter.Instance.GetEntry().tower_num = 0;
                        if (UserParameter.Instance.GetEntry().island_id_max < UserParameter.Instance.GetEntry().island_id)
                        {
                            if (UserParameter.Instance.GetEntry().island_id_max != 13)
                            {
                                end_check = true;
                            }
                            UserParameter.Instance.GetEntry().island_id_max = UserParameter.Instance.GetEntry().island_id;
                        }
                        if (UserParameter.Instance.GetEntry().island_id_max == 13)
                        {
                            UserParameter.Instance.GetEntry().island_id = 13;
                        }
                    }

                    // 残りタワーカウント
                    leave_tower_num = Instance.GetTowerMax() - UserParameter.Instance.GetEntry().tower_num;

                    // 命令
                    SuspendParam entry = UserParameter.Instance.GetSuspendParameter();
                    if (mst_episode_id != 0)        // エピソードがはいってたら
                    {
                        entry.EpisodeId = mst_episode_id;
                        entry.NewMapFlag = false;
                        entry.BattleMapFlag = false;
                    }
                    // tower_num 0 here means an island was just completed. Mine and material data
                    // are cleared and ClearFlag is set; NewMapFlag is true unless island_id_max is
                    // 13.
                    if (UserParameter.Instance.GetEntry().tower_num == 0)
                    {
                        SceneMain.GetInstance().SetSuspendMineClear(entry);
                        SceneMain.GetInstance().SetSuspendMaterialsClear(entry);
                        if (UserParameter.Instance.GetEntry().island_id_max == 13)
                        {
                            if (end_check)
                            {
                                entry.NewMapFlag = false;
                                entry.BattleMapFlag = false;
                            }
                            else
                            {
                                entry.EpisodeId = 0;    // アップデート処理の中でシーンを変えちゃうので0を入れとく
                                entry.NewMapFlag = false;
                                entry.BattleMapFlag = false;
                            }
                        }
                        else
                        {
                            entry.NewMapFlag = true;
                            entry.BattleMapFlag = false;
                        }
                        entry.ClearFlag = true;
                    }
                    else
                    {
                        // Every other floor only stores materials.
                        SceneMain.GetInstance().SetSuspendMaterials(entry);
                    }
                    TemotteManager.PlayersSave();

                    UsrEntry upe = UserParameter.Instance.GetEntry();
                    // Tutorial step 3 advances to 4 only on an island completion.
                    if(upe.tutorial_id == 3 && upe.tower_num == 0)
                    {
                        upe.tutorial_id = 4;
                        UserParameter.Instance.SetEntry(upe);
                    }

                    // The built floor's cost is passed negated. build_wait delays the camera pan
                    // by 30 calls after the connection ends.
                    SceneMain.GetInstance().SetNextSceneAddMaterial(1, -connect_next_build_value);
                    build_wait = 30;
                    state = State.PARAM_CONNECT_WAIT;
                }
                break;

            case State.PARAM_CONNECT_WAIT:
                {
                    if (SceneMain.GetInstance().IsConnectEnd())
                    {
                        state = State.CAMERA_MOVE_ISLAND_START;
                    }
                }
                break;

            case State.CAMERA_MOVE_ISLAND_START:
                {
                    // Counts build_wait down from 30; then only the island's y is taken as the
                    // target, with x forced to 0.
                    if (build_wait <= 0)
                    {
                        Vector3 temp = island_rt.anchoredPosition;
                        temp.x = 0;
                        cam_move_end_pos = island_rt.anchoredPosition;
                        cam_move_end_pos.x = 0;

                        state = State.CAMERA_MOVE_ISLAND;
                    }
                    else
                    {
                        build_wait--;
                    }
                }
                break;

            case State.CAMERA_MOVE_ISLAND:
                {
                    if(UpdateCameraMoveToTowerTop())
                    {
                        state = State.CAMERA_MOVE_ISLAND_END;
                    }
                }
                break;

            case State.CAMERA_MOVE_ISLAND_END:
                {
                    // tower_num 0 is the island-clear path. Markers are hidden, then island_id 13
                    // or above plays the island's own "on" animation, and any other island gets
                    // the ladder scene. Any other value shows the remaining-floor banner.
                    if (UserParameter.Instance.GetEntry().tower_num == 0)
                    {
                        HideLines();
                        if (UserParameter.Instance.GetEntry().island_id >= 13)
                        {
                            state = State.LAST_STAGE_ON_START;
                        }
                        else
                        {
                            state = State.TEMOTTE_START;
                        }
                    }
                    else
                    {
                        state = State.LEAVE_FLOOR_START;
                    }
                }
                break;

            case State.LEAVE_FLOOR_START:
                {
                    SceneMain.GetInstance().ShowTowerGoalGuide( leave_tower_num );

                    // The banner starts at y 850 and slides down 10 per call to 450, which takes
                    // 40 calls. It stays there for 31 calls while build_wait counts from 0 to 30,
                    // then slides back up at the same speed.
                    leave_panel_rt.anchoredPosition = new Vector2(0, 850);
                    SoundManager.Instance.playSE(SoundDefine.SE_TOWER_LEAVE_INFO);
                    build_wait = 0;
                    state = State.LEAVE_FLOOR;
                }
                break;

            case State.LEAVE_FLOOR:
                {
                    if (leave_panel_rt.anchoredPosition.y <= 450)
                    {
                        leave_panel_rt.anchoredPosition = new Vector2(0, 450);
                        if (build_wait >= 30)
                        {
                            build_wait = 0;
                            state = State.LEAVE_FLOOR_END;
                        }
                        build_wait++;
                    }
                    else
                    {
                        leave_panel_rt.anchoredPosition = new Vector2(0, leave_panel_rt.anchoredPosition.y - TOWER_MARGIN_Y);
                    }
                }
                break;

            case State.LEAVE_FLOOR_END:
                {
                    // Once the banner is back at 850, a pending episode fades to a scene change;
                    // otherwise the camera returns to the ground.
                    if (leave_panel_rt.anchoredPosition.y >= 850)
                    {
                        SceneMain.GetInstance().HideTowerGoalGuide();
                        if (mst_episode_id != 0)        // エピソードがはいってたら
                        {
                            state = State.EPISODE_START;
                        }
                        else
                        {
                            state = State.CAMERA_MOVE_BACK_START;
                        }
                    }
                    else
                    {
                        leave_panel_rt.anchoredPosition = new Vector2(0, leave_panel_rt.anchoredPosition.y + TOWER_MARGIN_Y);
                    }
                }
                break;

            case State.CAMERA_MOVE_BACK_START:
                {
                    state = State.CAMERA_MOVE_BACK;
                }
                break;

            case State.CAMERA_MOVE_BACK:
                {
                    if(UpdateCameraMoveToGround())
                    {
                        state = State.CAMERA_MOVE_BACK_WAIT;
                    }
                }
                break;

            case State.CAMERA_MOVE_BACK_WAIT:
                // Waits again on IsConnectEnd before input and the main game are given back.
                if (SceneMain.GetInstance().IsConnectEnd())
                {
                   state = State.CAMERA_MOVE_BACK_END;
                }
                break;

            case State.CAMERA_MOVE_BACK_END:
                {
                    // Without a roulette ticket, the manager returns to idle with the panel shown.
                    // With a ticket, it first requests the item.
                    if (SceneMain.GetInstance().is_roulette_ticket == false)
                    {
                        build_panel.ExeStart();
                        ShowBuildPanel();
                        SceneMain.GetInstance().MainGameReStart();
                        Module.EventSystemActive(true);
                        state = State.NONE;
                    }
                    else
                    {
                        state = State.ROULETTE_GET_START;
                    }
                }
                break;

            case State.ROULETTE_GET_START:
                {
                    // The flag and the state are set before the request, so the success callback
                    // clearing the flag is not overwritten.
                    is_roulette_connect = true;
                    state = State.ROULETTE_GET_WAIT;
                    GetRouletteTicket();
                }
                break;
                
            case State.ROULETTE_GET_WAIT:
                {
                    // After the success callback, one popup is made and input is enabled so it can
                    // be dismissed. When it is no longer active and enabled, it is destroyed and
                    // the state moves on.
                    if (is_roulette_connect == false)
                    {
                        if (popupObject == null)
                        {
                            popupObject = PopupWindow.MakePopupWindow(SceneMain.GetMainObject(SceneMain.EnumMainObject.UI_CANVAS).transform);
                            popupObject.Initialize("ルーレットチケットを１枚もらった", 1, 3, 0, null, string.Empty);
                            Module.EventSystemActive(true);
                        }
                        else
                        {
                            if (popupObject.IsActiveAndEnabled() == false)
                            {
                                GameObject.Destroy(popupObject.gameObject);
                                popupObject = null;
                                state = State.ROULETTE_GET_END;
                            }
                        }
                    }
                }
                break;

            case State.ROULETTE_GET_END:
                {
                    build_panel.ExeStart();
                    ShowBuildPanel();
                    SceneMain.GetInstance().MainGameReStart();
                    Module.EventSystemActive(true);
                    // Markers are rebuilt so that only floors above the new tower_num keep one.
                    SetMakeLineObjects();
                    state = State.NONE;
                }
                break;

            case State.EPISODE_START:
                {
                    HideLines();
                    state = State.EPISODE;
                }
                break;

            case State.EPISODE:
                {
                    // The episode path hides the markers, fades to black at speed 0.1 and waits
                    // for the fade. The episode id itself was stored in the suspend data by
                    // PARAM_CHECK.
                    Fade.SetSpeed(0.1f);
                    Fade.SetFadeMode(Fade.FadeMode.BLACK);
                    Fade.FadeOut();
                    state = State.EPISODE_END;
                }
                break;

            case State.EPISODE_END:
                {
                    if (Fade.IsOutEnd() == true)
                    {
                        Fade.SetSpeed(0.1f);

                        state = State.SCENE_CHANGE_WAIT;
                    }
                }
                break;

            case State.TEMOTTE_START:
                {
                    // island_id has already advanced, so mm is reloaded from keep_map_id; its
                    // island_dir decides the side the retainer comes from.
                    mm = Parameter.Instance.GetMap(1, keep_map_id);

                    Tower t = Instance.GetTopTowerObject();
                    // The parent is activated too; otherwise activating the child alone would not
                    // show it.
                    temotte_hashigo_rt.parent.gameObject.SetActive(true);   // 親も小窓
                    temotte_hashigo_rt.gameObject.SetActive(true);
                    hashigo_rt.gameObject.SetActive(false);

                    // Placed 50 above the top floor, fully transparent, playing animation "b".
                    Vector3 pos = t.GetComponent<RectTransform>().anchoredPosition;
                    pos.y += 50f;
                    temotte_hashigo_rt.anchoredPosition = pos;

                    Color temp_col = temotte_hashigo_rt.GetComponent<Image>().color;
                    temp_col.a = 0f;
                    temotte_hashigo_rt.GetComponent<Image>().color = temp_col;
                    temotte_hashigo_rt.GetComponent<Animator>().Play("b");

                    // Direction 1 keeps the normal scale and direction 2 mirrors it horizontally.
                    temotte_dir_no = mm.island_dir;
                    if (temotte_dir_no == 1)
                    {
                        temotte_hashigo_rt.localScale = Vector3.one;
                    }
                    else if (temotte_dir_no == 2)
                    {
                        temotte_hashigo_rt.localScale = new Vector3(-1, 1);
                    }

                    state = State.TEMOTTE_APPEAR;
                }
                break;

            case State.TEMOTTE_APPEAR:
                {
                    Color temp_col = temotte_hashigo_rt.GetComponent<Image>().color;
                    // Alpha rises by 0.1 per call, so it is opaque after about 10 calls.
                    if (temp_col.a < 1f)
                    {
                        temp_col.a += 0.1f;
                        temotte_hashigo_rt.GetComponent<Image>().color = temp_col;
                    }

                    Vector3 pos = temotte_hashigo_rt.anchoredPosition;
                    // Direction 1 moves left and direction 2 moves right, by 2.6667 per call until
                    // x reaches ±80. Starting from the top floor's x of 0, that takes 30 calls.
                    if (temotte_dir_no == 1)
                    {
                        if (pos.x <= -80)
                        {
                            pos.x = -80;
                            temotte_hashigo_rt.GetComponent<Animator>().Play("c");
                            build_wait = 0;
                            state = State.TEMOTTE_ACTION;
                        }
                        else
                        {
                            pos.x -= 2.666666666666666666666666666667f;
                        }
                    }
                    else if (temotte_dir_no == 2)
                    {
                        if (pos.x >= 80)
                        {
                            pos.x = 80;
                            temotte_hashigo_rt.GetComponent<Animator>().Play("c");
                            build_wait = 0;
                            state = State.TEMOTTE_ACTION;
                        }
                        else
                        {
                            pos.x += 2.666666666666666666666666666667f;
                        }
                    }
                    temotte_hashigo_rt.anchoredPosition = pos;
                }
                break;

            case State.TEMOTTE_ACTION:
                {
                    // After 15 calls the retainer moves back toward x 0 at the same speed while
                    // alpha falls by 0.05 per call. The state ends when alpha reaches 0, after
                    // about 20 calls and before the 30 needed to return, so direction 1 stops near
                    // x -27.
                    if (build_wait > 15)
                    {
                        Vector3 pos = temotte_hashigo_rt.anchoredPosition;
                        if (temotte_dir_no == 1)
                        {
                            if(pos.x >= 0)
                            {
                                pos.x = 0;
                            }
                            else
                            {
                                pos.x += 2.666666666666666666666666666667f;
                            }
                        }
                        else if (temotte_dir_no == 2)
                        {
                            if(pos.x <= 0)
                            {
                                pos.x = 0;
                            }
                            else
                            {
                                pos.x -= 2.666666666666666666666666666667f;
                            }
                        }
                        temotte_hashigo_rt.anchoredPosition = pos;

                        Color temp_col = temotte_hashigo_rt.GetComponent<Image>().color;
                        if (temp_col.a > 0f)
                        {
                            temp_col.a -= 0.05f;
                        }
                        else
                        {
                            temp_col.a = 0f;
                            state = State.TEMOTTE_END;
                        }

                        temotte_hashigo_rt.GetComponent<Image>().color = temp_col;
                    }
                    else if (build_wait == 15)
                    {
                        // At exactly call 15, animation "d" plays and the ladder appears 25
                        // further out and 30 above the retainer. The retainer's x scale is flipped
                        // so it faces back toward the tower.
                        temotte_hashigo_rt.GetComponent<Animator>().Play("d");
                        hashigo_rt.gameObject.SetActive(true);

                        Vector3 pos = hashigo_rt.anchoredPosition;
                        if (temotte_dir_no == 1)
                        {
                            pos.x = temotte_hashigo_rt.anchoredPosition.x - 25;
                            pos.y = temotte_hashigo_rt.anchoredPosition.y + 30;
                        }
                        else if (temotte_dir_no == 2)
                        {
                            pos.x = temotte_hashigo_rt.anchoredPosition.x + 25;
                            pos.y = temotte_hashigo_rt.anchoredPosition.y + 30;
                        }
                        hashigo_rt.anchoredPosition = pos;

                        Vector3 temp = temotte_hashigo_rt.localScale;
                        temp.x *= -1;
                        temotte_hashigo_rt.localScale = temp;
                    }
                    build_wait++;
                }
                break;

            case State.TEMOTTE_END:
                {
                    temotte_hashigo_rt.gameObject.SetActive(false);
                    state = State.FIRE_WORK_START;
                }
                break;

            case State.LAST_STAGE_ON_START:
                {
                    // IslandPlay does nothing when the island has no Animator, and
                    // IsIslandAnimationEnd then returns true, so a sprite-only island passes
                    // through at once.
                    IslandPlay("on");
                    state = State.LAST_STAGE_ON;
                }
                break;

            case State.LAST_STAGE_ON:
                {
                    if(IsIslandAnimationEnd("on"))
                    {
                        state = State.LAST_STATE_ON_END;
                    }
                }
                break;

            case State.LAST_STATE_ON_END:
                {
                    state = State.FIRE_WORK_START;
                }
                break;

   
            case State.FIRE_WORK_START:
                {
                    // The ladder is shown on both the ladder path and the island-animation path.
                    hashigo_rt.gameObject.SetActive(true);
                    build_wait = 0;
                    // Three fireworks are placed at x -200, 0 and 200, at y 400 minus the current
                    // scroll y. Their start delays are 0, 0.8 and 0.4.
                    effect_fire_work = new EffectObject[3];
                    is_effect_sound_play = new bool[effect_fire_work.Length];

                    for (int i = 0; i < effect_fire_work.Length; ++i)
                    {
                        effect_fire_work[i] = EffectManager.GetInstance().MakeEffect(20,
                                                                                        EffectManager.EffectType.FIRE_WORK,
                                                                                        0, Color.white, true);
                        effect_fire_work[i].SetPos(new Vector2(-200 + (i * 200), 400 - SceneMain.GetInstance().GetScrollValue().y));
                        effect_fire_work[i].SetLoopCount(1);
                        effect_fire_work[i].Play(0, false);
                    }
                    effect_fire_work[0].SetStartDelay(0, 0);
                    effect_fire_work[1].SetStartDelay((float)0.8, 0);
                    effect_fire_work[2].SetStartDelay((float)0.4, 0);
                    state = State.FIRE_WORK;
                }
                break;

            case State.FIRE_WORK:
                {
                    for (int i = 0; i < 3; ++i)
                    {
                        // Each firework's sound plays once, when that firework's play time passes
                        // 2.0.
                        if (is_effect_sound_play[i] == false && effect_fire_work[i].GetPlayTime(0) > 2.0f)
                        {
                            SoundManager.Instance.playSE(SoundDefine.SE_FIRE_WORK_A);
                            is_effect_sound_play[i] = true;
                        }
                    }
                    // After 60 counted calls the second sound plays and the congratulation is
                    // shown. build_wait restarts at 0 and is incremented to 1 below, so
                    // FIRE_WORK_END moves on at its 30th call.
                    if (build_wait >= 60)
                    {
                        build_wait = 0;
                        SoundManager.Instance.playSE(SoundDefine.SE_FIRE_WORK_B, 3.0f);
                        clear_grats_rt.gameObject.SetActive(true);
                        state = State.FIRE_WORK_END;
                    }
                    build_wait++;
                }
                break;

            case State.FIRE_WORK_END:
                {
                    if (build_wait >= 30)
                    {
                        state = State.CLEAR_START;
                    }
                    build_wait++;
                }
                break;

            case State.CLEAR_START:
                {
                    build_wait = 0;
                    state = State.CLEAR;
                }
                break;

            case State.CLEAR:
                {
                    // CLEAR waits for 61 calls, then starts the black fade.
                    if (build_wait >= 60)
                    {
                        Fade.SetSpeed(0.1f);
                        Fade.SetFadeMode(Fade.FadeMode.BLACK);
                        Fade.FadeOut();
                        state = State.CLEAR_END;
                    }
                    build_wait++;
                }
                break;

            case State.CLEAR_END:
                {
                    // Once the screen is black, the firework effect group 20 is released.
                    if (Fade.IsOutEnd() == true)
                    {
                        Fade.SetSpeed(0.1f);
                        EffectManager.GetInstance().ReleaseEffectGroup(20, true);
                        state = State.SCENE_CHANGE_WAIT;
                    }
                }
                break;

            case State.SCENE_CHANGE_WAIT:                   // 建築接続待ち
                {
                    // When the connection ends, the main game and input are restarted. From then
                    // on SCENE_CHANGE returns true on every call until Initialize resets the
                    // state.
                    if (true == SceneMain.GetInstance().IsConnectEnd())
                    {
                        SceneMain.GetInstance().MainGameReStart();
                        Module.EventSystemActive(true);
                        state = State.SCENE_CHANGE;
                    }
                }
                break;

            case State.SCENE_CHANGE:
                {
                    return true;
                }

            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// タワーの性状をさす位置にカメラを移動させる
    /// </summary>
    /// <returns></returns>
    private bool UpdateCameraMoveToTowerTop()
    {
        // カメラを移動させる
        Vector3 cam_pos = SceneMain.GetInstance().GetMapScrolPos();
        // The target scroll y is -566 - (cam_move_end_pos.y - BASE_POS_Y). x closes 1/5 of its gap
        // per call and snaps to 0 once within 1.
        Vector3 direction = Vector3.zero;
        bool is_end = false;
        direction.x = cam_move_end_pos.x - cam_pos.x;
        // The y step is 1/30 of (cam.y + 566 - d), where d is the target's height above
        // BASE_POS_Y, so the step grows as the camera moves. From y -566 with a target y of 950 (d
        // = 300), the steps are -10, -10.33 and so on, and the target -866 is reached on the 22nd
        // call and snapped.
        direction.y = cam_pos.y - -566 - (cam_move_end_pos.y - BASE_POS_Y);
        cam_pos.x += direction.x / 5;
        cam_pos.y += direction.y / 30;
        if (Mathf.Abs(cam_pos.x) <= 1)
        {
            cam_pos.x = 0;
        }
        if (-1 <= cam_pos.x && cam_pos.x <= 1)
        {
            cam_pos.x = 0;
        }
        if (cam_pos.y - -566 <= (cam_move_end_pos.y - BASE_POS_Y) * -1)
        {
            cam_pos.y = -566 - (cam_move_end_pos.y - BASE_POS_Y);
            is_end = true;
        }
        SceneMain.GetInstance().SetMapScrollPosition(cam_pos);

        // オブジェクトをカメラが移動したのに合わせて移動させる
        SetBuildPanelDefaultPos();
        // The panel follows the pointer. Its position is reset to the default, then set to the
        // pointer's world point with z 0, then offset by (0, 70).
        cam_pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        cam_pos.z = 0;
        build_panel.transform.position = cam_pos;
        SetBuildPanelPosOffset(new Vector2(0, 70));

        return is_end;
    }

    /// <summary>
    /// 地面の性状をさす位置にカメラを移動させる
    /// </summary>
    /// <returns></returns>
    private bool UpdateCameraMoveToGround()
    {
        // カメラを移動させる
        Vector3 cam_pos = SceneMain.GetInstance().GetMapScrolPos();
        // Exactly on the ground, the method returns at once without touching the panel.
        if (cam_pos.y == -566)
        {
            return true;
        }
        Vector3 direction = cam_pos;
        bool is_end = false;
        direction.y -= -566;
        // Each call closes 1/5 of the gap to -566, snapping once the gap is within 1; a camera
        // above -566 snaps in a single call. From -866 the gap shrinks 300, 240, 192 and so on,
        // and falls under 1 on the 26th call.
        cam_pos.y -= direction.y / 5;
        if (cam_pos.y >= -567)
        {
            cam_pos.y = -566;
            is_end = true;
        }

        SceneMain.GetInstance().SetMapScrollPosition(cam_pos);

        // オブジェクトをカメラが移動したのに合わせて移動させる
        SetBuildPanelDefaultPos();
        // The offset is the remaining gap with its sign flipped, and it reaches 0 on the ground.
        SetBuildPanelPosOffset(new Vector2(0, -(cam_pos.y - -566)));

        return is_end;
    }

    /// <summary>
    /// 動いている物を止める
    /// </summary>
    public void ExeStop()
    {
        // The flag makes repeated calls do nothing until ExeStart runs. The towers and the panel
        // are stopped together.
        if (is_exe_stop == false)
        {
            // タワー本体を止める
            foreach (Tower t in t_parent.GetComponentsInChildren<Tower>())
            {
                if (t != null)
                {
                    t.ExeStop();
                }
            }

            // ボタンを止める
            build_panel.ExeStop();

            is_exe_stop = true;
        }
    }

    /// <summary>
    /// 動いている物を動かす
    /// </summary>
    public void ExeStart()
    {
        // Does the reverse of ExeStop. BUILD_READY also uses it to restart the towers during a
        // build.
        if (is_exe_stop == true)
        {
            // タワー本体を動かす
            foreach (Tower t in t_parent.GetComponentsInChildren<Tower>())
            {
                if (t != null)
                {
                    t.ExeStart();
                }
            }

            // ボタンを動かす
            build_panel.ExeStart();

            is_exe_stop = false;
        }
    }

    /// <summary>
    /// 介入中かどうか
    /// </summary>
    /// <returns></returns>
    public bool IsControl()
    {
        // Set in NONE on the first charged frame, and cleared only when the camera is back on the
        // ground and scrolling is unlocked.
        return is_tower_control;
    }

    /// <summary>
    /// Computes next_build_value for floor tower_num + 1 of the current island and refreshes the
    /// flag returned by IsLimit. Island 1 always costs 1000.
    /// </summary>
    public void UpdateMasterInfo()
    {
        int island_id = UserParameter.Instance.GetEntry().island_id;
        if (island_id == 1)     // チュートリアル
        {
            next_build_value = 1000;
        }
        else
        {
            int floor = UserParameter.Instance.GetEntry().tower_num + 1;
            MstMapParam mmp = Parameter.Instance.GetMapParam(1, island_id);
            if (mmp != null)
            {
                // Cost = (tower_calc_value/2)·floor·(floor+1)/2 + tower_exp_1f -
                // tower_calc_value/2, times tower_calc_rate and rounded by the +0.5. With calc
                // value 100, exp 500 and rate 1.0, floor 1 costs 500, floor 3 costs 50·6 + 450 =
                // 750, and each floor adds 50·floor to the previous one.
                int c = (int)(mmp.tower_calc_value / 2) * (floor * (floor + 1) / 2);
                int e = mmp.tower_exp_1f - (mmp.tower_calc_value / 2);
                next_build_value = c + e;
                next_build_value = (int)((float)next_build_value * mmp.tower_calc_rate + .5f);
            }
            else
            {
                // With no parameter row, the cost is 0.
                next_build_value = 0;
            }
        }

        // 次の島があるかどうか
        is_exit_next_island = Parameter.Instance.GetMap(1, island_id + 1) == null;
    }

    public void UpdateMstMapInfoFromUserParameter()
    {
        // mm_array is loaded first, because mm and tower_max are both read from it.
        mm_array = MakeMstMapArray(1, UserParameter.Instance.GetEntry().island_id);
        mm = GetMstMapFromMstMapArray(UserParameter.Instance.GetEntry().tower_num);
        tower_max = GetTowerMaxFromMstMapArray();
        GetEpisodeArrayFromMaster();
    }

    /// <summary>
    /// その島は何階あるかをしっかり数える
    /// </summary>
    /// <param name="world_id">ワールドID</param>
    /// <param name="map_id">島ID</param>
    /// <returns>マスタデータの配列</returns>
    public MstMap[] MakeMstMapArray(int world_id, int map_id)
    {
        MstMap[] temp = null;

        // Two passes: the first counts the rows of world_id whose map_id equals the user's current
        // island_id, and the second stores each row at its map_idx. The map_idx values therefore
        // have to run from 0 to count - 1.
        int array_length = 0;
        foreach (MstMap mm in Parameter.Instance.GetMapAll())
        {
            if (mm.world_id == world_id && mm.map_id == UserParameter.Instance.GetEntry().island_id)
            {
                array_length++;
            }
        }
        temp = new MstMap[array_length];

        array_length = 0;
        foreach (MstMap mm in Parameter.Instance.GetMapAll())
        {
            if (mm.world_id == world_id && mm.map_id == UserParameter.Instance.GetEntry().island_id)
            {
                temp[mm.map_idx] = mm;
            }
        }

        return temp;
    }

    /// <summary>
    /// 特殊階を考慮して、何階あるかを数える
    /// </summary>
    /// <returns>階層数</returns>
    public int GetTowerMaxFromMstMapArray()
    {
        MstMap temp = null;

        // 特殊階を考慮して、何階あるかを数える
        foreach (MstMap mm in mm_array)
        {
            if (temp == null)
            {
                temp = mm;
            }
            else
            {
                if (temp.tower_max < mm.tower_max)
                {
                    temp = mm;
                }
            }
        }

        return temp.tower_max;
    }

    /// <summary>
    /// 特殊階の管理技法から、該当する技法を探して該当した技法を返す
    /// </summary>
    /// <param name="tower_num">タワーの数</param>
    /// <returns></returns>
    public MstMap GetMstMapFromMstMapArray(int tower_num)
    {
        MstMap map = null;

        int max = 0;
        foreach (MstMap mm in mm_array)
        {
            if (max == 0)
            {
                // Row k matches when the previous row's tower_max is below tower_num and
                // tower_num is at most row k's own tower_max. Only the first row accepts 0.
                // Example with rows 5 and 12: tower_num 3 gives row 0, 8 gives row 1, and a value
                // that matches no row returns null.
                if (max <= tower_num && tower_num <= mm.tower_max)
                {
                    map = mm;
                    break;
                }
            }
            else
            {
                if (max < tower_num && tower_num <= mm.tower_max)
                {
                    map = mm;
                    break;
                }
            }

            max = mm.tower_max;
        }

        return map;
    }

    /// <summary>
    /// マスタデータを見て、移動エピソードがはいっている層を数える
    /// </summary>
    public void GetEpisodeArrayFromMaster()
    {
        System.Collections.Generic.List<int> temp_ep = new System.Collections.Generic.List<int>();
        System.Collections.Generic.List<int> temp_ro = new System.Collections.Generic.List<int>();
        // Keeps the triggers of the user's world and island; type 1 goes to the episode floors,
        // type 2 to the roulette floors, and other types are ignored.
        foreach (MstEventTrigger met in Parameter.Instance.GetEventTriggerAll())
        {
            if (met.world_id == UserParameter.Instance.GetEntry().world_id
                && met.map_id == UserParameter.Instance.GetEntry().island_id)
            {
                if (met.event_type == 1)        // エピソード
                {
                    temp_ep.Add(met.tower_no);
                }
                else if (met.event_type == 2)   // ルーレット
                {
                    temp_ro.Add(met.tower_no);
                }
            }
        }
        
        // An array is null when it has no floors. SetMakeLineObjects returns early when there are
        // no episode floors, so roulette markers are also not drawn in that case.
        if (temp_ep.Count > 0)
        {
            exists_episode_array = new int[temp_ep.Count];
            for (int i = 0; i < exists_episode_array.Length; ++i)
            {
                exists_episode_array[i] = temp_ep[i];
            }
        }
        else
        {
            exists_episode_array = null;
        }

        if (temp_ro.Count > 0)
        {
            exists_roulette_array = new int[temp_ro.Count];
            for (int i = 0; i < exists_roulette_array.Length; ++i)
            {
                exists_roulette_array[i] = temp_ro[i];
            }
        }
        else
        {
            exists_roulette_array = null;
        }
    }

    /// <summary>
    /// タワーの内容
    /// </summary>
    /// <returns></returns>
    public MstMap GetMstMap()
    {
        return mm;
    }

    /// <summary>
    /// タワーの上限
    /// </summary>
    /// <returns></returns>
    public int GetTowerMax()
    {
        return tower_max;
    }

    /// <summary>
    /// 生成したタワーを取る
    /// </summary>
    /// <param name="idx"></param>
    /// <returns></returns>
    public Tower FindTower(int idx)
    {
        // Searches only direct children and returns the first whose GetIdx matches, or null.
        foreach (Transform t in t_parent)
        {
            Tower temp = t.GetComponent<Tower>();

            if (temp.GetIdx() == idx)
            {
                return temp;
            }
        }

        return null;
    }

    /// <summary>
    /// 最上階のタワーオブジェクトを返す
    /// </summary>
    /// <returns></returns>
    public Tower GetTopTowerObject()
    {
        Tower temp_tower = null;

        // Returns the child Tower with the highest anchored y, the base included. The first one
        // found wins a tie, and the result is null when there are none.
        foreach (Tower t in t_parent.GetComponentsInChildren<Tower>())
        {
            if (temp_tower == null)
            {
                temp_tower = t;
            }
            else if (temp_tower.GetComponent<RectTransform>().anchoredPosition.y < t.GetComponent<RectTransform>().anchoredPosition.y)
            {
                temp_tower = t;
            }
        }

        return temp_tower;
    }

    /// <summary>
    /// 上限に達したか
    /// </summary>
    /// <returns></returns>
    public bool IsBuildMax()
    {
        // True once tower_num reaches tower_max, and also whenever tower_max is 0.
        if (tower_max <= UserParameter.Instance.GetEntry().tower_num)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 上限かどうか
    /// </summary>
    /// <returns></returns>
    public bool IsLimit()
    {
        return is_exit_next_island;
    }

    
    /// <summary>
    /// 状態の取得
    /// </summary>
    /// <returns></returns>
    public State GetState()
    {
        return state;
    }

    /// <summary>
    /// 最高タワー部の高さの取得
    /// </summary>
    /// <returns></returns>
    public float GetMaxHeight()
    {
        return max_height;
    }

    /// <summary>
    /// タワー郡の作成と配置
    /// </summary>
    /// <returns></returns>
    public bool MakeTowers()
    {
        // Refreshes the cost and removes every part. The base sits at BASE_POS_Y, and the first
        // floor's y starts at TOWER_ADD_BASE_Y.
        UpdateMasterInfo();
        RemoveAll();

        max_height = 0.0f;
        maked_tower_max_idx = 0;

        MakeTowerBase(1);
        max_height = TOWER_ADD_BASE_Y;

        if (UserParameter.Instance.GetEntry().tower_num > 0)
        {
            Tower t = null;

            // Builds min(tower_num, tower_max) floors. maked_tower_max_idx records that count for
            // MakeTopTowerAdd.
            int max = tower_max;
            if (UserParameter.Instance.GetEntry().tower_num < max)
            {
                max = UserParameter.Instance.GetEntry().tower_num;
            }
            maked_tower_max_idx = max;

            // タワーココから
            for (int i = 1; i <= max; ++i)
            {
                // The last floor built gets the ceiling image.
                if (i >= max)
                {
                    t = MakeTower(i, true);
                }
                else
                {
                    t = MakeTower(i, false);
                }
                // The next floor starts at this floor's top, lowered by 10 for plain floors and by
                // 13 otherwise. With tower_id 1, tower_max 10 and tower_num 3, the margins are 13
                // (floor 1), 10 (floor 2) and 13 (floor 3, the last).
                max_height = t.GetPos().y + t.GetSize().y;

                // 普通のタワーだったら、通常修正値を取る
                if (mm.tower_id == 1 && i != 1 && i != tower_max && i < max)
                {
                    max_height -= TOWER_MARGIN_Y;
                }
                else
                {
                    max_height -= TOWER_RATE_MARGIN_Y;
                }
            }

        }

        SortTowers();

        return true;
    }


    /// <summary>
    /// 土台のタワーを1つ作る
    /// </summary>
    /// <param name="i_id"></param>
    /// <returns></returns>
    private GameObject MakeTowerBase(int i_id)
    {
        GameObject temp = null;
        GameObject prefab = null;
        RectTransform temp_rt = null;

        prefab = Resources.Load<GameObject>("Prefab/Tower");
        temp = GameObject.Instantiate(prefab);
        temp.transform.SetParent(t_parent, false);
        // SortTowers finds the base by the exact name "tower_base0000".
        temp.name = string.Format("tower_base{0:0000}", 0);
        temp_rt = temp.GetComponent<RectTransform>();
        temp_rt.sizeDelta = new Vector2(TOWER_BASE_WIDTH, TOWER_BASE_HEIGHT);
        temp_rt.anchoredPosition = new Vector3(0, BASE_POS_Y);
        temp.GetComponent<Tower>().Init(i_id, 0, Tower.ImageType.BASE);

        return temp;
    }

    /// <summary>
    /// タワーを1つ実態化して作る
    /// </summary>
    /// <param name="floor_num">何階か</param>
    /// <param name="is_last">最上階かどうか</param>
    /// <returns>作ったタワー</returns>
    public Tower MakeTower(int floor_num, bool is_last)
    {
        // A floor number of 0 or less makes no object and returns null.
        if (floor_num <= 0)
        {
            return null;
        }

        GameObject temp = null;
        GameObject prefab = null;
        RectTransform temp_rt = null;
        int tower_pos = 0;

        prefab = Resources.Load<GameObject>("Prefab/Tower");
        temp = GameObject.Instantiate(prefab);
        temp_rt = temp.GetComponent<RectTransform>();
        temp_rt.SetParent(t_parent, false);
        // SortTowers parses the four-digit number at the end of this name.
        temp.name = string.Format("tower_{0:0000}", floor_num);
        tower_pos = floor_num - 1;
        Vector2 size;
        // The plain 128×64 size is used only for tower_id 1 on a floor that is neither tower_max
        // nor the last one built; every other floor is 166.4×83.2.
        if (mm.tower_id == 1 && floor_num != tower_max && is_last == false)
        {
            size = new Vector2(TOWER_WIDTH, TOWER_HEIGHT);
        }
        else
        {
            size = new Vector2(TOWER_RATE_WIDTH, TOWER_RATE_HEIGHT);
        }
        temp_rt.sizeDelta = size;
        // For tower_id 1, a ceiling from floor 3 up lowers the shared max_height by 2 before it is
        // placed.
        if (mm.tower_id == 1 && floor_num >= 3 && is_last == true)
        {
            max_height -= 2;
        }
        temp_rt.anchoredPosition = new Vector3(0, max_height);
        Tower to = temp.GetComponent<Tower>();

        if (is_last)
        {
            // 一番上を作る時はmax_height情報を更新しない
            to.Init(mm.tower_id, floor_num, Tower.ImageType.CEILING);
        }
        else
        {
            to.Init(mm.tower_id, floor_num, Tower.ImageType.NORMAL);
        }

        return to;
    }

    /// <summary>
    /// 新たにできた最上階のタワーを増加時の実態さんにして出す
    /// </summary>
    public Tower MakeTopTowerAdd()
    {
        GameObject temp = null;
        GameObject prefab = null;
        Tower tav = null;
        RectTransform temp_rt = null;
        int tower_pos = 0;

        // Raises the built-floor count and places the new ceiling at y 746.4 + (n - 1)·54, so the
        // 4th floor goes at 908.4. The size is always the plain one.
        maked_tower_max_idx++;

        prefab = Resources.Load<GameObject>("Prefab/Tower");
        temp = GameObject.Instantiate(prefab);
        temp_rt = temp.GetComponent<RectTransform>();
        temp_rt.SetParent(t_parent, false);
        temp.name = string.Format("tower_{0:0000}", maked_tower_max_idx);
        tower_pos = maked_tower_max_idx - 1;
        Vector2 size = new Vector2(TOWER_WIDTH, TOWER_HEIGHT);
        temp_rt.sizeDelta = size;
        temp_rt.anchoredPosition = new Vector3(0, TOWER_ADD_BASE_Y + (tower_pos * (temp_rt.sizeDelta.y - TOWER_MARGIN_Y)));
        tav = temp.GetComponent<Tower>();
        
        tav.Init(mm.tower_id,  maked_tower_max_idx, Tower.ImageType.CEILING);

        // max_height becomes the new floor's anchored y.
        max_height = temp_rt.anchoredPosition.y;

        SortTowers();
        return tav;
    }


    /// <summary>
    /// すべてのタワー情報を削除する
    /// </summary>
    private void RemoveAll()
    {
        // Children are detached, then destroyed, one at a time. Destroy is deferred to the end of
        // the frame, so without SetParent(null) childCount would not drop and the loop would not
        // end. The break is there because the hierarchy changed during the enumeration.
        while (t_parent.childCount > 0)
        {
            foreach (Transform t in t_parent)
            {
                if (t != null)
                {
                    t.SetParent(null);
                    GameObject.Destroy(t.gameObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// tower_0***の順番になるようにソート
    /// </summary>
    private void SortTowers()
    {
        int num = 0;

        // The base goes first, then the other children are placed from the highest number down.
        // Base plus tower_0001 to tower_0003 becomes base, 0003, 0002, 0001, so lower floors draw
        // later, on top of upper ones. Each other child has to end in a distinct number from 1 to
        // childCount - 1, or the loop cannot place all of them.
        int nokori = t_parent.childCount;
        foreach (RectTransform t in t_parent)
        {
            if (t.gameObject.name == "tower_base0000")
            {
                t.SetSiblingIndex(num);
                num++;
                nokori--;
                break;
            }
        }
        while (num < t_parent.childCount)
        {
            foreach (RectTransform t in t_parent)
            {
                string temp = t.gameObject.name.Substring(t.gameObject.name.Length - 4);

                if (int.Parse(temp) == nokori)
                {
                    t.SetSiblingIndex(num);
                    num++;
                    nokori--;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// タワーを建てるマークをタップした判定を取る
    /// </summary>
    /// <returns></returns>
    public bool IsTapping()
    {
        return build_panel.IsCharge();
    }

    /// <summary>
    /// 建設ボタンの数値を変更
    /// </summary>
    public void UpdateBuildPanelNumber()
    {
        if (build_panel != null)
        {
            // Uses the same formula as UpdateMasterInfo, but the cast truncates without the +0.5:
            // with rate 1.5 and a base of 751 this gives 1126 where UpdateMasterInfo gives 1127.
            // The IsLimit flag is left unchanged.
            int island_id = UserParameter.Instance.GetEntry().island_id;
            if (island_id == 1)     // チュートリアル
            {
                next_build_value = 1000;
            }
            else
            {
                int floor = UserParameter.Instance.GetEntry().tower_num + 1;
                MstMapParam mmp = Parameter.Instance.GetMapParam(1, island_id);
                if (mmp != null)
                {
                    int c = (int)(mmp.tower_calc_value / 2) * (floor * (floor + 1) / 2);
                    int e = mmp.tower_exp_1f - (mmp.tower_calc_value / 2);
                    next_build_value = c + e;
                    next_build_value = (int)((float)next_build_value * mmp.tower_calc_rate);
                }
                else
                {
                    next_build_value = 0;
                }
            }

            build_panel.Init((int)next_build_value);
        }
    }

    /// <summary>
    /// 建設ボタンの表示
    /// </summary>
    public void ShowBuildPanel()
    {
        // Shows the panel with the cost most recently computed.
        build_panel.Init((int)next_build_value);
        build_panel.Show();
    }

    /// <summary>
    /// 建設ボタンの変更
    /// </summary>
    /// <param name="pos">現状パーセンテージのみ</param>
    public void SetBuildPanelPos(Vector2 pos)
    {
        build_panel.SetPos(pos);
    }

    /// <summary>
    /// 建設ボタンの変更
    /// </summary>
    /// <param name="pos">オフセット値</param>
    public void SetBuildPanelPosOffset(Vector2 pos)
    {
        build_panel.SetPosOffset(pos);
    }

    /// <summary>
    /// 建設ボタンの標準位置の設定
    /// </summary>
    public void SetBuildPanelDefaultPos()
    {
        build_panel.SetDefaultPos();
    }

    /// <summary>
    /// The t_parent parameter hides the field of the same name; callers pass add_panel_rt.
    /// </summary>
    private RectTransform MakeLineObject(RectTransform t_parent, Vector2 pos, LineType type)
    {
        GameObject new_object;
        RectTransform new_rt;
        Image new_image;
        new_object = new GameObject();

        new_rt = new_object.AddComponent<RectTransform>();
        new_image = new_object.AddComponent<Image>();
        string file_path = string.Empty;

        new_rt.SetParent(t_parent, false);
        // The bottom-centre pivot and anchor make pos.y the marker's bottom edge, measured from
        // the parent's bottom.
        new_rt.pivot = new Vector2(0.5f, 0);
        new_rt.anchorMax = new_rt.anchorMin = new Vector2(0.5f, 0);
        new_rt.anchoredPosition = pos;
        new_rt.localScale = Vector3.one;
        // Markers ignore raycasts, so taps reach what lies under them.
        new_image.raycastTarget = false;
        switch (type)
        {
            case LineType.GOAL:
                new_object.name = "GoalLine";
                new_rt.sizeDelta = new Vector2(LINE_GOAL_WIDTH, LINE_GOAL_HEIGHT);
                file_path = string.Format("images/MainMap/tower_goal_line");
                break;
            case LineType.LEFT:
                new_object.name = "RestLineL";
                new_rt.sizeDelta = new Vector2(LINE_REST_WIDTH, LINE_REST_HEIGHT);
                file_path = string.Format("images/MainMap/tower_rest_line_L");
                break;
            case LineType.RIGHT:
                new_object.name = "RestLineR";
                new_rt.sizeDelta = new Vector2(LINE_REST_WIDTH, LINE_REST_HEIGHT);
                file_path = string.Format("images/MainMap/tower_rest_line_R");
                break;
            // The roulette marker reuses the left rest-line sprite and adds a 64×64 icon child at
            // x 160.
            case LineType.ROULETTE:
                new_object.name = "Roulette";
                new_rt.sizeDelta = new Vector2(LINE_REST_WIDTH, LINE_REST_HEIGHT);
                file_path = string.Format("images/MainMap/tower_rest_line_L");
                GameObject img_object = new GameObject();
                RectTransform img_rt = img_object.AddComponent<RectTransform>();
                Image img_image = img_object.AddComponent<Image>();
                img_object.name = "img";
                img_rt.SetParent(new_rt, false);
                img_rt.sizeDelta = new Vector2(TOWER_HEIGHT, TOWER_HEIGHT);
                img_rt.anchoredPosition = new Vector2(160, 0);
                img_image.sprite = Resources.Load<Sprite>("images/Roulette/roulette_icon");
                break;
            default:
                break;
        }
        new_image.sprite = Resources.Load<Sprite>(file_path);

        // Registered so that HideLines, ShowLines and ReleaseLineObjectAll reach it.
        line_list.Add(new_rt);

        return new_rt;
    }

    private void ReleaseLineObjectAll()
    {
        if(line_list == null)
        {
            return;
        }

        foreach(RectTransform rt in line_list)
        {
            if(rt != null)
            {
                GameObject.Destroy(rt.gameObject);
            }
        }
        line_list.Clear();
    }

    /// <summary>
    /// Destroys the previous markers and builds one for each event floor above the current
    /// tower_num.
    /// </summary>
    public void SetMakeLineObjects()
    {
        ReleaseLineObjectAll();

        if (exists_episode_array == null)
        {
            return;
        }

        RectTransform rt = null;
        float begin = TOWER_ADD_BASE_Y;
        float temp;
        bool left_right;
        // Island direction 1 starts the markers on the left, and the side alternates from there.
        if (mm.island_dir == 1)     // 島が左だったら（ラインを見せる位置が右左が入れ替わる）
        {
            left_right = true;
        }
        else
        {
            left_right = false;
        }
        // For each floor, begin advances half a floor step before placing and half after, so
        // markers sit at mid-floor. The half step is 27 (half of 64 - 10) on plain floors and 35.1
        // (half of 83.2 - 13) otherwise. Floor 1 lands at 746.4 + 35.1 = 781.5, and a plain floor
        // 2 at 746.4 + 70.2 + 27 = 843.6.
        for (int i = 1; i <= tower_max; ++i)
        {
            if (mm.tower_id == 1 && i != 1 && i != tower_max)
            {
                temp = 27f;
            }
            else
            {
                temp = 35.1f;
            }
            begin += temp;
            foreach (int ii in exists_episode_array)
            {
                // The top floor gets a centred GOAL marker, and other episode floors go at -31 or
                // 31. The side flips after every marker, the goal included.
                if (i == ii && i > UserParameter.Instance.GetEntry().tower_num)
                {
                    if (i == tower_max)
                    {
                        rt = MakeLineObject(add_panel_rt, new Vector2(0, begin), LineType.GOAL);
                    }
                    else if (true == left_right)
                    {
                        rt = MakeLineObject(add_panel_rt, new Vector2(-31f, begin), LineType.LEFT);
                    }
                    else 
                    {
                        rt = MakeLineObject(add_panel_rt, new Vector2(31f, begin), LineType.RIGHT);
                    }

                    left_right = !left_right;
                }
            }
            if(exists_roulette_array != null)
            {
                foreach (int ii in exists_roulette_array)
                {
                    if (i == ii && i > UserParameter.Instance.GetEntry().tower_num)
                    {
                        // Roulette markers always sit at -31 and do not flip the side.
                        rt = MakeLineObject(add_panel_rt, new Vector2(-31f, begin), LineType.ROULETTE);
                    }
                }
            }
            begin += temp;

        }
    }

    /// <summary>
    /// エピソードマークを出す
    /// </summary>
    public void ShowLines()
    {
        foreach(RectTransform rt in line_list)
        {
            if(rt != null)
            {
                rt.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// エピソードマークを隠す
    /// </summary>
    public void HideLines()
    {
        foreach (RectTransform rt in line_list)
        {
            if (rt != null)
            {
                rt.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// ゴールの高さを取る
    /// </summary>
    /// <returns></returns>
    private float GetGoalHeight()
    {
        // Returns 0 when there is no goal marker, for example before SetMakeLineObjects has run.
        foreach(RectTransform rt in line_list)
        {
            if(rt != null)
            {
                if(rt.gameObject.name == "GoalLine")
                {
                    return rt.anchoredPosition.y;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// The island is placed at the goal marker's height, so this has to run after
    /// SetMakeLineObjects. It goes at x -192 for direction 1 and at 192 otherwise.
    /// </summary>
    public void SetMakeIsland()
    {
        ReleaseIsland();
        if (mm.island_dir == 1)     // 島が左にいる
        {
            MakeIsland(island_parent, new Vector2(-192f, GetGoalHeight()), mm.island_id);
        }
        else                        // 島が右にいる
        {
            MakeIsland(island_parent, new Vector2(192f, GetGoalHeight()), mm.island_id);
        }
    }

    /// <summary>
    /// 島の作成と、初期位置の設置
    /// </summary>
    /// <param name="t_parent">親</param>
    /// <param name="pos">位置情報</param>
    private void MakeIsland(RectTransform t_parent, Vector2 pos, int id)
    {
        GameObject new_object = null;
        Image new_image = null;

        new_object = new GameObject();
        island_rt = new_object.AddComponent<RectTransform>();
        new_image = new_object.AddComponent<Image>();

        new_object.name = "Island";
        island_rt.SetParent(t_parent, false);
        island_rt.anchorMax = island_rt.anchorMin = new Vector2(0.5f, 0);
        island_rt.pivot = new Vector2(0.5f, 0.5f);
        island_rt.localScale = Vector3.one;
        // Island 12 goes at x -85 on either side, sized 332.8×166.4. Other islands are 128 squares
        // raised by 62 above the given point.
        if (id == 12)
        {
            island_rt.anchoredPosition = new Vector2(-85, pos.y);
            island_rt.sizeDelta = new Vector2(TOWER_BASE_WIDTH * 1.28f, TOWER_BASE_HEIGHT);
        }
        else
        {
            island_rt.anchoredPosition = pos + new Vector2(0, (TOWER_WIDTH / 2) - 2);
            island_rt.sizeDelta = new Vector2(TOWER_WIDTH, TOWER_WIDTH);
        }
        new_image.raycastTarget = false;
        ChangeIsland(id);
    }

    private void ChangeIsland(int id)
    {
        // The sprite path carries three digits, so island 7 becomes island_007. Without a sprite,
        // an Animator is added with an instantiated controller and plays "wait"; only such islands
        // respond to IslandPlay.
        string file_path = string.Format("images/Island/island_{0:000}", id);
        Sprite temp = Resources.Load<Sprite>(file_path);
        Animator animator;
        if (temp == null)
        {
            animator = island_rt.gameObject.AddComponent<Animator>();
            file_path = string.Format("Animation/Island/island_{0:000}/island_{1:000}", id, id);
            animator.runtimeAnimatorController = GameObject.Instantiate((RuntimeAnimatorController)Resources.Load(file_path));
            animator.Play("wait");
        }
        else
        {
            island_rt.GetComponent<Image>().sprite = temp;
        }
    }

    private void ReleaseIsland()
    {
        if(island_rt != null)
        {
            GameObject.Destroy(island_rt.gameObject);
        }
    }

    /// <summary>
    /// Does nothing without an island or an Animator.
    /// </summary>
    public void IslandPlay(string anim_name)
    {
        if (island_rt == null)
        {
            return;
        }
        Animator anim = island_rt.GetComponent<Animator>();
        if (anim != null)
        {
            anim.Play(anim_name);
            return;
        }
    }

    /// <summary>
    /// 指定アニメーション(ノンループ)が終了したか
    /// </summary>
    /// <param name="anim_name">アニメーション名</param>
    /// <returns></returns>
    protected bool IsIslandAnimationEnd(string anim_name)
    {
        // Returns true without an island or an Animator. Otherwise it is true only when the base
        // layer's current state is anim_name and its normalized time has reached 1.
        if (island_rt == null)
        {
            return true;
        }
        Animator anim = island_rt.GetComponent<Animator>();
        if (anim == null)
        {
            return true;
        }
        var state = anim.GetCurrentAnimatorStateInfo(0);
        int hash = Animator.StringToHash(string.Format("{0}.{1}", "Base Layer", anim_name));
        if (state.fullPathHash == hash && state.normalizedTime >= 1.0f)
        {
            return true;
        }
        return false;
    }

	/// <summary>
	/// Requests one item from the server. The state machine follows it through is_roulette_connect,
	/// and other code can follow it through IsConnect and GetErrResult.
	/// </summary>
	private void GetRouletteTicket()
	{
		is_connect = true;
		err_result = null;

		// エラーがあった時用のcallback
		SE.NetClient.ServerControl.Instance.SetErrorCallBack(delegate(DataBase.DB_Result res)
		{
			// Stores the failure, with rc -1 when no result was passed, then removes this callback
			// and ends the connection. is_roulette_connect is left unchanged here.
			if (res != null)
			{
				Debug.Log(ToString() + " : rc" + res.rc.ToString() + " " + res.err);
				err_result = res;
			}
			else
			{
				Debug.Log(ToString() + " : rc-1");
				err_result = new DataBase.DB_Result();
				err_result.rc = -1;
			}

			// コールバック戻す
			SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
			is_connect = false;
		});


		Dictionary<string, string> prm = new Dictionary<string, string>();

		prm.Clear();
		prm.Add("it_tp1", "1");
		prm.Add("it_id1", "2");
		prm.Add("it_nm1", "1");
		prm.Add("it_lv1", "0");
		prm.Add("it_ex1", "0");

		// The success callback stores any returned items and resets build_tower_connect_status to
		// 0 in the suspend data.
		SE.NetClient.ServerControl.Instance.GetItem(0, 0, 1, prm, null,
			(string jsonStr) =>
			{
				Debug.Log("jsonStrGetItem" + jsonStr);

				DataBase.BuyOrGetItem_Res map = SE.Utility.Json.Deserialize<DataBase.BuyOrGetItem_Res>(jsonStr);

				// item
				if (map.item_list != null && map.item_list.GetLength(0) != 0)
				{
					UserParameter.Instance.SetItem(map.item_list);
				}

				SuspendParam entry = UserParameter.Instance.GetSuspendParameter();
				entry.build_tower_connect_status = 0;		// ロールバック
				UserParameter.Instance.SetSuspendParameter(entry);

				// Clearing the ticket flag and is_roulette_connect lets ROULETTE_GET_WAIT show its
				// popup.
				SceneMain.GetInstance().is_roulette_ticket = false;

				is_roulette_connect = false;
				SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
				is_connect = false;
				err_result = null;
			}
		);
	}
}
