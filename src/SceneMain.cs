/*
 * Runs the main field scene of a Unity game: a horizontally scrolled map on which static managers
 * run towers, mines, characters and dropped materials. Around the map it drives two crane gacha
 * objects, the header and menus, config and jewel shop, roulette, screenshot capture and scripted
 * tutorial windows. onCreate wires the managers to scene objects, restores saved materials and
 * picks a starting state. onUpdate then waits for the background bundle to load, handles any
 * pending scene change, and stops the frame while a sub-window reports an error or a running
 * connection. Only after that does it step three state machines: state for the main flow, state2
 * for config and shop, and state3 for the menus. Server calls register an error callback that
 * leads to the title scene, and their success callbacks move state on later; material positions
 * and timing are written to SuspendParam on pause, home and battle exits.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using SE.Utility;
using SE.NetClient;
using PM;
using System.Collections.Generic;

/// <summary>
/// Scene component kept as a singleton: onCreate stores it in instance, and the static helpers
/// GetInstance, GetMainObject and CraneBasketOutStart reach the scene through that field.
/// </summary>
public class SceneMain : SceneBase {
    /// <summary>
    /// Main flow state, stepped by the switch in onUpdate and, within ROULETTE_START..ROULETTE_END,
    /// by RouletteProcess. onUpdate and battleButton test ranges by declaration order
    /// (ROULETTE_START..ROULETTE_END, ADMOVIE_START..ADMOVIE_END), so members added inside those
    /// blocks join the ranges.
    /// </summary>
    public enum State {
		NONE,
		START,
		BG_LOAD_WAIT,
		COMM_WAIT,
		NEXT_SCENE,
		NEXT_SCENE_WAIT,
		UNIT_MENU,
		UNIT_MENU_WAIT,
		MENU,
		MENU_WAIT,
		MENU_CLOSE,
		MENU_CLOSE_WAIT,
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
		TUTORIAL01_BEFORE,
		TUTORIAL02_BEFORE,
		TUTORIAL01_BEFORE_WAIT,
		TUTORIAL01_BEFORE_WAIT2,
		TUTORIAL02_BEFORE_WAIT,
		TUTORIAL02_BEFORE_WAIT2,
		TUTORIAL03_BEFORE_WAIT,
		TUTORIAL03_BEFORE_WAIT2,
		TUTORIAL04_BEFORE_WAIT,
		TUTORIAL04_BEFORE_WAIT2,
		TUTORIAL05_BEFORE_WAIT,
		TUTORIAL05_BEFORE_WAIT2,
		TUTORIAL10_BEFORE_WAIT,
		TUTORIAL10_BEFORE_WAIT2,
		TUTORIAL11_BEFORE_WAIT,
		TUTORIAL11_BEFORE_WAIT2,
		TUTORIAL_WAIT,
		TUTORIAL_WAIT2,
		TUTORIAL_LIST_WAIT,
		TUTORIAL_LIST_WAIT2,
		TUTORIAL_TIRED_WAIT,
		TUTORIAL_TIRED_WAIT2,
		GET_SERVER_TIME,
		GET_SERVER_TIME_WAIT,
		GET_MATERIAL_CHECK,
		GET_MATERIAL,
		GET_MATERIAL_WAIT,
		TOWER_BUILDING,
		INTERS_AD_START,
		INTERS_AD_WAIT,
		INTERS_AD_END,
		ADMOVIE_START,
		ADMOVIE_WAIT,
		ADMOVIE_SAVE,
		ADMOVIE_SAVE_WAIT,
		ADMOVIE_END_WAIT,
		ADMOVIE_END,
		ADMOVIE_ERROR,
		ADMOVIE_ERROR_END,
		ROULETTE_START,
		ROULETTE_START_WAIT,
		ROULETTE_BEFORE,
		ROULETTE_BEFORE_WAIT,
		ROULETTE_END_WAIT,
		ROULETTE,
		ROULETTE_END,
	};
	
	/// <summary>
	/// Config and jewel shop sub-flow, stepped by ConfigAndJewelShopExe only while is_open_config
	/// is true.
	/// </summary>
	public enum State2 {
		NONE,
		CONFIG_IN,
		CONFIG_IN_WAIT,
		CONFIG,
		CONFIG_OUT,
		CONFIG_OUT_WAIT,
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
		SCENE_END,
	};
	
	/// <summary>
	/// Menu sub-flow, stepped by ActionMenu on every frame that it is not NONE; MENU_CLOSE_WAIT
	/// moves on to whatever nextState3 holds.
	/// </summary>
	public enum State3 {
		NONE,
		UNIT_MENU,
		UNIT_MENU_WAIT,
		MENU,
		MENU_WAIT,
		MENU_CLOSE,
		MENU_CLOSE_WAIT,
		MENU_ERASE,
		MENU_ERASE_WAIT,
		MENU_APEAR,
		MENU_APEAR_WAIT,
		MENU_ERASE2,
		SCENE_END,
	};

	/// <summary>
	/// Selects the crane animator state in ChangeGachaAnimation: WAIT plays "Wait", PLAY plays
	/// "Play".
	/// </summary>
	public enum GachaAnimType {
		WAIT,
		PLAY,
	};
	
	/// <summary>
	/// Cast to int and written to the animator integer "rare_value", so the member order is the
	/// value: N_R is 0, SR is 1, SSR_LG is 2.
	/// </summary>
	public enum GachaEffectType {
		N_R,			//「ブロンズ」「シルバー」「ゴールド」
		SR,				//「レインボー」
		SSR_LG,			//「/レインボー/神河」「レインボー/イリス」
	};
	
	/// <summary>
	/// Keys for GetMainObject; the five canvas members map in order to effect_add_canvases[0]
	/// through [4].
	/// </summary>
	public enum EnumMainObject {
		MAIN_CAMERA,
		CANVAS,
		SORTING_CANVAS_1,
		SORTING_CANVAS_2,
		SORTING_CANVAS_3,
		BETWEEN_CANVAS,
		UI_CANVAS,
		MAIN_SCROLL_OBJ,
		MAIN_SCROLL_CONTENT,
		MAIN_TOWER,
		MAIN_MINE,
		MAIN_MINE_ICON,
		MAIN_MATERIAL,
		MAIN_TEMOTTE,
		MAIN_PILON,
		MAIN_SCROLL_BUTTON_OBJ_0,
		MAIN_SCROLL_BUTTON_OBJ_1,
		MAIN_AD_BUTTON_OBJ,
		MAIN_ROULETTE_BUTTON_OBJ,
	};

	/// <summary>
	/// Chosen on each touch-down by UpdateTapMode: COLLECT_MODE sweeps materials under the finger,
	/// SCROLL_MODE drags the map.
	/// </summary>
	public enum TAP_MODE {
		NONE,
		COLLECT_MODE,
		SCROLL_MODE,
	};

	public Text mat_text;
	public Sprite[] BackGroundSprite;
  	public GameObject[] scrollButtonObj;
	public scrollMenu[] scroll_menu;
	public Camera cam;
	public Canvas main_canvas;
	public Canvas ui_canvas;
	public ScrollRect scroll_rect_obj;
	public GameObject scroll_bg_obj;
	public GameObject ground_obj;
	public GameObject collect_obj;
	public RectTransform office_rt;
	public Canvas[] effect_add_canvases;

	/// <summary>
	/// Width added to the scroll background beyond the 640-unit layout when the screen is scaled to
	/// a height of 1136; for a 1536x2048 screen it is 1536*1136/2048 - 640 = 212. The scroll clamps
	/// subtract it again.
	/// </summary>
	private float wall_size;
	public RectTransform tower_rt;
	public TowerBuildPanel tower_build_panel;
	public RectTransform tower_add_panel_rt;
	public RectTransform tower_leave_rt;
	public GameObject tower_clear_grats;
	public RectTransform temo_hasigo_rt;
	public Animator temo_hasigo_anim;
	public RectTransform hasigo_obj;
	public GameObject hanabi_obj;
	public ParticleSystem[] hanabi_ps;
	public RectTransform island_parent_rt;
	public RectTransform mine_rt;
	public RectTransform mine_icon_rt;
	public GameObject material_obj;
	public GameObject temotte_obj;
	public GameObject finger_ball;
	public GameObject crane_normal;
	private CraneObject crane_normal_obj;
	private CraneObject crane_rare_obj;
	public GameObject crane_rare;
	public GameObject pilon_obj;
	public Image boost_img;
	public HeaderPanel hp_mod;
	public GameObject debug_temotte_info_panel;
	public GameObject gachaBarRootObj;
	public GameObject gachaExecRootObj;
	/// <summary>
	/// Set when the unit menu opens; State.NONE reads it once all menus are closed, to apply a
	/// formation change a single time and then clear it.
	/// </summary>
	private bool is_open_unit_ui;
	/// <summary>
	/// Tracks whether mine and character icons are shown, so onUpdate calls Show/Hide only once per
	/// change of state3.
	/// </summary>
	private bool is_open_ui;
	/// <summary>
	/// Result flag of SetNextSceneAddMaterial, read through IsConnectEnd; false while that request
	/// is pending.
	/// </summary>
	private bool is_connect_end;
	/// <summary>
	/// When true, the add-material success callback stores build_tower_connect_status = 1 in
	/// SuspendParam, otherwise 0.
	/// </summary>
	public bool is_roulette_ticket;
	/// <summary>
	/// Static crane basket sequence state: CraneBasketOutStart moves it out of NONE, UpdateCraneOut
	/// steps it, and onCreate resets it to NONE.
	/// </summary>
	public static CraneOutState cout_state;
	/// <summary>
	/// Materials still to drop from the basket; set by CraneBasketOutStart and decremented once per
	/// material spawned.
	/// </summary>
	private static float crane_basket_out_max;
	private GameObject crane_basket_obj;
	private Animator crane_basket_animator;
	private int crane_basket_out_wait;
	/// <summary>
	/// Spawn rate per frame, fixed at crane_basket_out_max / 300 when the basket opens.
	/// </summary>
	private float crane_basket_out_num_frame;
	/// <summary>
	/// Fractional accumulator for that rate: its integer part is spawned each frame and the
	/// remainder carries over, so with 150 to drop (0.5 per frame) one material comes out on every
	/// second spawning frame.
	/// </summary>
	private float crane_basket_out_num_frame_calc;
	/// <summary>
	/// Frames left until the next dust effect while materials drop; reset to 10 after each effect.
	/// </summary>
	private int crane_effect_wait;
	/// <summary>
	/// Static request flag: when set and state is NONE, onUpdate calls UpdateUseDrinkConnect for
	/// use_drink_player; both are static, so they are set from outside before the call.
	/// </summary>
	public static bool is_use_drink_connect;
	public static DataBase.UsrPlayer use_drink_player;
	public DataBase.DB_Result purchase_item_res;
	/// <summary>
	/// Guards UpdateUseDrinkConnect so that only one useItem request is in flight; both callbacks
	/// clear it.
	/// </summary>
	public bool is_drink_connect;
	public UnitMenuPanel ump_mod;
	public GameObject[] UnitMenuObj;
	public GameObject[] unitMenuButtonObj;
	public GameObject[] MenuObj;
	public GameObject[] SubObj;
	public ScrollRect msvRect;
	public GameObject[] PopupObj;
	public GameObject BPWinObj;
	private BPWin bpWin;
	public GameObject[] HeadderObj;
	public GameObject[] configGameObject;
	public GameObject[] shopGameObject;
	public ServentScrollView[] ssv;
	private SceneUnit sceneUnitObj;
	private GameObject sceneUnitGameObject;
	public GameObject[] MenuFade;
	private ShopWin shopObject;
	private JewelShop jewelShopObject;
	private PopupWindow popupObject;
	private ConfigWin configObject;
	private CaptureMenu captureMenu;
	private PopupWindow popup_permission;
	public Text[] TextObject;
	public GameObject NotCaptureObj;
	public GameObject CaptureMenuObj;
	public GameObject CaptureMenuMask;
	private UnityEngine.Object[] bgObject;
	private string bgFileName;
	/// <summary>
	/// False while the background asset bundle is loading; until it turns true, onUpdate does
	/// nothing else.
	/// </summary>
	private bool isBgLoad;
	private State state;
	private State nextState;
	private State2 state2;
	private State2 nextState2;
	private State3 state3;
	private State3 nextState3;
	/// <summary>
	/// When true, onUpdate only runs the fade and scene change toward next_scene_name.
	/// </summary>
	private bool is_next_scene;
	private DataBase.MstSocialMoneyShop[] mstSocialMoneyShop;
	private int BuyShopId;
	private DataBase.MstSocialMoneyShop jewelShopData;
	/// <summary>
	/// Set on resume when the formation holds a collecting character; State.NONE consumes it and
	/// starts the GET_SERVER_TIME sequence.
	/// </summary>
	private bool getMaterialFlag;
	/// <summary>
	/// Seconds between the saved FinalTime and the server time, computed in GET_MATERIAL_CHECK.
	/// </summary>
	private int passTime;
	/// <summary>
	/// Materials granted for time away, shown in the popup and added by getMaterial.
	/// </summary>
	private int getMaterialCount;
	private DataBase.UpdateParamRes update_param_res;
	private DataBase.DB_Result purchase_shop_res;
	private DataBase.PurchaseChargingMoney_Res purchase_charge_res;
	private DataBase.UsrEntry usrEntry;
	private TutorialWin TutorialWinObject;
	public GameObject rootObj;
	private FingerObj fingerObj;
	/// <summary>
	/// Jewel amount sent with the next SetTutorialData; 300 when the last tutorial step ends, reset
	/// to 0 after any response.
	/// </summary>
	private int tutorial_add_jewel_connect;
	/// <summary>
	/// True while config or the jewel shop is open; onUpdate then hands the frame to
	/// ConfigAndJewelShopExe and skips the rest.
	/// </summary>
	private bool is_open_config;
	public GameObject configRootObj;
	public GameObject configMask;
	private bool is_inters_ad;
	/// <summary>
	/// State restored when the roulette ends; RouletteButton and AdMovieButton only store it when
	/// state is NONE.
	/// </summary>
	private State backup_state;
	/// <summary>
	/// Static stop flag checked by MainGameStop and MainGameReStart so that each acts only on a
	/// real change; is_game_stop_old keeps its value across the config window.
	/// </summary>
	private static bool is_game_stop;
	private static bool is_game_stop_old;
	/// <summary>
	/// First of two scroll locks; UpdateMapScrollLock enables ScrollRect dragging only when both
	/// this and is_scroll_lock2 are false.
	/// </summary>
	private bool is_scroll_lock;
	private bool is_scroll_lock2;
	private int is_keep_bgm_no;
	/// <summary>
	/// Suspend-collect sequence flag; onUpdate clears it together with suspend_collect_seq only
	/// when the sequence reaches 99.
	/// </summary>
	private bool is_suspend_collect;
	private int suspend_collect_seq;
	public RectTransform debug_hp_panel;
	/// <summary>
	/// Touch state for UpdateHitMaterial: current mode, touch-down position and the finger position
	/// one frame earlier.
	/// </summary>
	private TAP_MODE tap_mode;
	private Vector2 first_tap_pos;
	private Vector2 bef_tap_pos;
	/// <summary>
	/// Inertial scroll after a drag: accell_inertia.x is added to the map each frame and decays
	/// until it reaches zero.
	/// </summary>
	private bool is_inertia;
	private Vector2 accell_inertia;
	private GameObject SICObject;
	private RouletteWin rouletteWin;
	private bool scrollMenuDispFlag;
	/// <summary>
	/// Set to 16 while a tutorial window has opened the unit menu through mainMenuControl, so the
	/// menu is opened once and later closed.
	/// </summary>
	private int mmcStatus;
	/// <summary>
	/// Layout positions captured in onCreate: [0] and [1] from HeadderObj[0..1], [2] to [4] from
	/// UnitMenuObj[0..2]; capture and roulette slide menus back to these.
	/// </summary>
	private Vector2[] BackupMenuPos = new Vector2[6];
	/// <summary>
	/// Targets for the slide animations: hide positions for capture, field menu, main menu and
	/// battle window, and a default back-menu position.
	/// </summary>
	private Vector2 CapturePos = new Vector2(0f, -120f);
	private Vector2 fieldMenuBackMenuPos = new Vector2(720f, 230f);
	private Vector2 mainMenuBackMenuPos = new Vector2(102f, 60f);
	private Vector2 battleWinBackMenuPos = new Vector2(0f, 280f);
	public Image[] serventImg = new Image[2];
	/// <summary>
	/// Four tweens shared by capture and roulette: [0] UnitMenuObj[0], [1] the header button, [2]
	/// UnitMenuObj[2], [3] the battle window.
	/// </summary>
	private SE.Utility.MovePosition[] moveObject2 = new SE.Utility.MovePosition[4];
	private string next_scene_name = string.Empty;
	private Vector2[] tempBackupPos = new Vector2[3];
	/// <summary>
	/// Tweens for MENU_ERASE and MENU_APEAR; slots 0 and 2 drive UnitMenuObj[0] and UnitMenuObj[2].
	/// </summary>
	private SE.Utility.MovePosition[] unitMoveObject = new SE.Utility.MovePosition[3];
	private Vector2 CapturePos2 = new Vector2(0f, 0f);
	private Vector2 defaultBackMenuPos = new Vector2(720f, 302f);
	/// <summary>
	/// Indexed directly by ground id in ChangeBackground, so id 12 reads the last entry; id 1 takes
	/// a built-in sprite and never reads this table.
	/// </summary>
	private string[] backgroundFilename = new string[] {
		string.Empty, "st_0001", "st_0002", "st_0003", "st_0004", "st_0005", "st_0006",
		"st_0007", "st_0008", "st_0009", "st_0010", "st_0011", "st_0012_1"
	};
	
    /// <summary>
    /// Default y of the scroll background; GetScrollValue reports y relative to it.
    /// </summary>
    public const float SCROLL_INIT_Y = -566f;
    /// <summary>
    /// UpdateCraneOut divides the map offset by this, so the map moves a tenth of its remaining
    /// distance to centre on each frame, with a minimum step of 1.
    /// </summary>
    public const float CRANE_BASKET_OUT_SECOND = 10f;	 //< 素材連携時　出現までにかける時間（秒）
    public const int MENU_MOVE_TIME2   = 5;             //< 出現、消去時間2（5/30秒）
	
	public enum CraneAnimationType {
		NONE,
		WAIT,
		START,
		OPEND,
		END,
	};

	public enum CraneOutState {
		NONE,
		MOVE_CENTER,
		START,
		IN,
		MATERIAL_OUT,
		MATERIAL_OUT_END,
		OUT,
		END,
	};

	/// <summary>
	/// Set in onCreate; null before that, and the static helpers return null or skip their work
	/// while it is null.
	/// </summary>
	private static SceneMain instance = null;

	/// <summary>
	/// Returns null until onCreate has run.
	/// </summary>
	public static SceneMain GetInstance() {
		return instance;
	}

	public static bool IsGameStop()
	{
		return is_game_stop;
	}

	/// <summary>
	/// Acts only when stopped: restarts effects and every manager, shows the finger ball and makes
	/// both cranes tappable again, mirroring MainGameStop.
	/// </summary>
	public void MainGameReStart() {
		if (is_game_stop) {
			is_game_stop                 = false;

			EffectManager.GetInstance().ExeStart();
			TemotteManager.ExeStart();
			MineManager.ExeStart();
			TowerManager.Instance.ExeStart();
			MaterialManager.ExeStart();
			
			finger_ball.SetActive(true);
			
			crane_normal.GetComponent<Image>().raycastTarget = true;
			crane_rare.GetComponent<Image>().raycastTarget = true;
			
			MapScrollUnLock();
		}
	}

	/// <summary>
	/// Acts only when running: freezes effects and managers, hides the finger ball, turns off crane
	/// raycasts so the gacha cannot be tapped, and locks the map scroll.
	/// </summary>
	public void MainGameStop() {
		if (!is_game_stop) {
			is_game_stop                 = true;

			EffectManager.GetInstance().ExeStop();
			TemotteManager.ExeStop();
			MineManager.ExeStop();
			TowerManager.Instance.ExeStop();
			MaterialManager.ExeStop();
			
			finger_ball.SetActive(false);
			
			crane_normal.GetComponent<Image>().raycastTarget = false;
			crane_rare.GetComponent<Image>().raycastTarget = false;
			
			MapScrollLock();
		}
	}
	
	public void debug_stop_button() {
		MainGameStop();
	}
	
	public void debug_start_button() {
		MainGameReStart();
	}

	/// <summary>
	/// Either lock flag turns off horizontal dragging and inertia; only with both flags false are
	/// they turned back on.
	/// </summary>
	private void UpdateMapScrollLock()
	{
		if (is_scroll_lock) {
            scroll_rect_obj.horizontal = false;
			scroll_rect_obj.inertia    = false;
		}
		else {
			if (is_scroll_lock2) {
	            scroll_rect_obj.horizontal = false;
				scroll_rect_obj.inertia    = false;
			}
			else {
				scroll_rect_obj.horizontal = true;
				scroll_rect_obj.inertia    = true;
			}
		}
	}

	/// <summary>
	/// Does nothing if there is no ScrollRect or if this lock is already held.
	/// </summary>
	public void MapScrollLock()
	{
		if (scroll_rect_obj == null) {
			return;
		}

		if (!is_scroll_lock) {
			is_scroll_lock = true;
			UpdateMapScrollLock();
		}
	}

	public void MapScrollUnLock()
	{
	}
	
	/// <summary>
	/// Second lock flag, driven by button input and independent of is_scroll_lock.
	/// </summary>
	public void MapScrollLockToButton()
	{
		if (scroll_rect_obj == null) {
			return;
		}
		
		if (!is_scroll_lock2) {
			is_scroll_lock2 = true;
			UpdateMapScrollLock();
		}
	}
	
	/// <summary>
	/// Releases only the button lock; dragging comes back only if is_scroll_lock is also clear.
	/// </summary>
	public void MapScrollUnLockToButton()
	{
		if (scroll_rect_obj == null) {
			return;
		}
		
		if (is_scroll_lock2) {
			is_scroll_lock2 = false;
			UpdateMapScrollLock();
		}
	}

	/// <summary>
	/// Reports locked as ScrollRect.horizontal being false, except that tutorial steps 9 and 10
	/// always report unlocked even though onUpdate locks the map in those steps.
	/// </summary>
	public bool IsMapScrollLock()
	{
		if (scroll_rect_obj == null) {
			return false;
		}
		
		if (usrEntry.tutorial_id == 9 || usrEntry.tutorial_id == 10) {
			return false;
		}
		
		return !(scroll_rect_obj.horizontal);
	}

	/// <summary>
	/// Puts the background back at x 0 and y SCROLL_INIT_Y.
	/// </summary>
	public void SetMapScrollDefaultPosition()
	{
		if (scroll_bg_obj == null) {
			return ;
		}
		
		scroll_bg_obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, SCROLL_INIT_Y);
	}

	/// <summary>
	/// Applies only while ScrollRect dragging is off, when the manual drag code owns the position.
	/// x is clamped to ±(width - 640 - wall_size) / 2: a width of 2000 with wall_size 212 gives
	/// ±574; y is not clamped.
	/// </summary>
	public void SetMapScrollPosition(Vector2 pos)
	{
		if (scroll_bg_obj == null) {
			return ;
		}

		if (scroll_rect_obj == null) {
			return ;
		}
		
		if (scroll_rect_obj.horizontal) {
			return ;
		}
		
		RectTransform rt = scroll_bg_obj.GetComponent<RectTransform>();
		Vector2 backup = rt.anchoredPosition;
		float limit_scroll_x = (rt.sizeDelta.x - 640f - wall_size) / 2f;
		if (pos.x < -limit_scroll_x) {
			pos.x = -limit_scroll_x;
		}
		if (limit_scroll_x < pos.x) {
			pos.x = limit_scroll_x;
		}
		rt.anchoredPosition = pos;
	}

	/// <summary>
	/// Same clamp as SetMapScrollPosition, but adds pos to the current position; used by the scroll
	/// buttons, inertia and held drags.
	/// </summary>
	public void AddMapScrollPosition(Vector2 pos)
	{
		if (scroll_bg_obj == null) {
			return ;
		}

		if (scroll_rect_obj == null) {
			return ;
		}
		
		if (scroll_rect_obj.horizontal) {
			return ;
		}
		
		RectTransform rt = scroll_bg_obj.GetComponent<RectTransform>();
		Vector2 next_pos = rt.anchoredPosition;
		next_pos += pos;
		float limit_scroll_x = (rt.sizeDelta.x - 640f - wall_size) / 2f;
		if (next_pos.x < -limit_scroll_x) {
			next_pos.x = -limit_scroll_x;
		}
		if (limit_scroll_x < next_pos.x) {
			next_pos.x = limit_scroll_x;
		}
		rt.anchoredPosition = next_pos;
	}

	/// <summary>
	/// Returns zero when there is no scroll background.
	/// </summary>
	public Vector2 GetMapScrolPos()
	{
		if (scroll_bg_obj == null) {
			return Vector2.zero;
		}

		return scroll_bg_obj.GetComponent<RectTransform>().anchoredPosition;
	}

	/// <summary>
	/// Adds to UserParameter's pending addMaterial, which SetNextSceneAddMaterial later sends to
	/// the server and resets to zero.
	/// </summary>
	public static void AddMaterialValue(int idx, long amount)
	{
		UserParameter.Instance.addMaterial += (float)amount;
	}

	/// <summary>
	/// Sets instance before anything else, so any GetInstance call made while the managers below
	/// initialise already sees this scene.
	/// </summary>
	protected override void onCreate() {
		instance = this;
		Module.GetInstance().SideMaskEnabled();
        Debug.Log("def_sens = " + scroll_rect_obj.scrollSensitivity);
		// Raises the ScrollRect wheel sensitivity to 1000; the log lines on either side print the
		// value before and after.
		scroll_rect_obj.scrollSensitivity = 1000F;
		Debug.Log("set_sens = " + scroll_rect_obj.scrollSensitivity);

		is_drink_connect = false;
		is_use_drink_connect = false;
		// Widening the background by wall_size and subtracting it again in the clamps keeps the
		// scroll limit at (original width - 640) / 2 on any aspect ratio.
		wall_size = Screen.width * (1136f / Screen.height) - 640f;
		Vector2 def = scroll_bg_obj.GetComponent<RectTransform>().sizeDelta;
		def.x += wall_size;
		scroll_bg_obj.GetComponent<RectTransform>().sizeDelta = def;
		
		EffectManager.GetInstance().Init(effect_add_canvases);
        // Island map row, read below for the two gacha ids.
        DataBase.MstMap map = Parameter.Instance.GetMap(1, UserParameter.Instance.GetEntry().island_id);
		temo_hasigo_rt.gameObject.SetActive(false);

		mstSocialMoneyShop = Parameter.Instance.GetSocialMoneyShopAll();
		hp_mod.Initialize();
		hp_mod.SetOrbText(UserParameter.Instance.GetEntry().game_orb, true);
		hp_mod.SetJewelText(UserParameter.Instance.GetEntry().game_jewel + UserParameter.Instance.GetEntry().social_jewel, true);
		ump_mod.Initialize();
		ump_mod.SetMaterialText(UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()), true);

		TowerManager.Instance.Initialize(tower_rt, tower_build_panel, island_parent_rt, tower_add_panel_rt, tower_leave_rt, 
						temo_hasigo_rt, hasigo_obj.GetComponent<RectTransform>(), tower_clear_grats.GetComponent<RectTransform>());
		TowerManager.Instance.MakeTowers();
		
		TowerManager.Instance.SetMakeLineObjects();
		TowerManager.Instance.SetMakeIsland();

        DataBase.MstMap mapTwMng = TowerManager.Instance.GetMstMap();
        // The BGM is switched only when the map has a nonzero bgm_no and channel 0 is not already
        // playing it; the playing id is compared with bgm_no - 1.
        ChangeBackground(mapTwMng.ground_id, mapTwMng.sky_r, mapTwMng.sky_g, mapTwMng.sky_b);
		if (mapTwMng != null
         && mapTwMng.bgm_no != 0
         && SoundManager.Instance.getPlayingBgmId(0) != (mapTwMng.bgm_no - 1)) {
			SoundManager.Instance.KillAllBGM();
            SoundManager.Instance.playBGM(mapTwMng.bgm_no);
		}

		PilonManager.Initialize(pilon_obj.transform);
		InitBoostImage();
		MineManager.Initialize(mine_rt, mine_icon_rt);
		MineManager.InitMakeMines();
		TemotteManager.Initialize(temotte_obj.transform, office_rt);
		MaterialManager.Initialize(material_obj.transform, collect_obj.GetComponent<RectTransform>());
		
		crane_normal_obj = crane_normal.GetComponent<CraneObject>();
		crane_rare_obj = crane_rare.GetComponent<CraneObject>();
		
		// A gacha id of 0 in the map row hides that crane; otherwise the crane is initialised with
		// its gacha row and shared UI roots and set to its Wait animation.
		DataBase.MstGacha normal = Parameter.Instance.GetGacha(map.gacha_silver);
		DataBase.MstGacha capsule = Parameter.Instance.GetGacha(100001);	//< とりあえず決め打ち
		if (map.gacha_silver > 0) {
			crane_normal.SetActive(true);
			crane_normal_obj.Init(CraneObject.GachaType.NORMAL
							, normal
							, capsule
							, gachaBarRootObj.transform
							, gachaExecRootObj.transform
							, UnitMenuObj
							, HeadderObj[1]
							, MenuObj[0]
							, map.gacha_silver
							, PopupObj[0]
							, rootObj
			);
			ChangeGachaAnimation(0, GachaAnimType.WAIT, SceneMain.GachaEffectType.N_R);
		}
		else {
			crane_normal.SetActive(false);
		}
		
		normal = Parameter.Instance.GetGacha(map.gacha_gold);
		if (map.gacha_gold > 0) {
			crane_rare.SetActive(true);
			crane_rare.GetComponent<CraneObject>().Init(CraneObject.GachaType.RARE
							, normal
							, null
							, gachaBarRootObj.transform
							, gachaExecRootObj.transform
							, UnitMenuObj
							, HeadderObj[1]
							, MenuObj[0]
							, map.gacha_gold
							, PopupObj[0]
							, rootObj
			);
			ChangeGachaAnimation(1, GachaAnimType.WAIT, SceneMain.GachaEffectType.N_R);
		}
		else {
			crane_rare.SetActive(false);
		}

		finger_ball.SetActive(false);
		getMaterialFlag = false;
		
		SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
		// Rebuilds the materials left on the field at the last save before any input is handled.
		RecoveryMaterials();
		
		// 移動制御のインスタンス化
		for (int i = 0; i < 4; i++) {
			moveObject2[i] = new SE.Utility.MovePosition();
		}

		// Menu positions are captured before any slide runs, so every later slide-in returns to
		// the layout positions.
		for (int i = 0; i < 2; i++) {
			BackupMenuPos[i].x = HeadderObj[i].GetComponent<RectTransform>().anchoredPosition.x;
			BackupMenuPos[i].y = HeadderObj[i].GetComponent<RectTransform>().anchoredPosition.y;
		}
		
		for (int i = 0; i < 3; i++) {
			BackupMenuPos[i + 2].x = UnitMenuObj[i].GetComponent<RectTransform>().anchoredPosition.x;
			BackupMenuPos[i + 2].y = UnitMenuObj[i].GetComponent<RectTransform>().anchoredPosition.y;
		}
		
		// 移動制御のインスタンス化
		for (int i = 0; i < 3; i++) {
			unitMoveObject[i] = new SE.Utility.MovePosition();
		}
		
		// UnitMenuObj[2] depends on tutorial progress: below step 11 it is hidden, and from 11 up
		// to TUTORIAL_END it is active but its image is off.
		UnitMenuObj[2].SetActive(true);
		HeadderObj[3].SetActive(false);
		UnitMenuObj[2].GetComponent<Image>().enabled = true;
		usrEntry = UserParameter.Instance.GetEntry();
		if (usrEntry.tutorial_id < Define.TUTORIAL_END) {		//< 0のときはroot
			if (usrEntry.tutorial_id < 11) {	//< リセットして遊べるようにする
				UnitMenuObj[2].SetActive(false);
			}
			else if (usrEntry.tutorial_id < Define.TUTORIAL_END) {
				UnitMenuObj[2].GetComponent<Image>().enabled = false;
			}

			if (usrEntry.tutorial_id == 9) {
				msvRect.horizontalNormalizedPosition = 0f;
			}

			HeadderObj[3].SetActive(false);
		}
		else {
			// In both branches the roulette button HeadderObj[3] is shown only when the SPIN item
			// count is nonzero.
			int roulette_flag = tutorialControl.getTutorialFlag(usrEntry, (int)tutorialControl.Flag.ROULETTE);
			if (roulette_flag != 0) {
				DataBase.UsrItem temoPuni = UserParameter.Instance.GetItemId(Define.ITEM.SPIN);
				if (temoPuni != null
				 && temoPuni.item_num != 0) {
					HeadderObj[3].SetActive(true);
				}
			}
			else {
				HeadderObj[3].SetActive(false);
				DataBase.UsrItem temoPuni = UserParameter.Instance.GetItemId(Define.ITEM.SPIN);
				if (temoPuni != null
				 && temoPuni.item_num != 0) {
					HeadderObj[3].SetActive(true);
				}
			}
		}
		
		hp_mod.gameObject.SetActive(true);
		HeadderObj[1].SetActive(true);
		// During the tutorial the header panel and HeadderObj[1] stay hidden until
		// UpdateTutorialData reaches TUTORIAL_END.
		if (usrEntry.tutorial_id < Define.TUTORIAL_END) {		//< 0のときはroot
			hp_mod.gameObject.SetActive(false);
			HeadderObj[1].SetActive(false);
		}
		
		scrollButtonObj[0].SetActive(true);
		scrollButtonObj[1].SetActive(true);
		
		// scroll_menu is reallocated from scrollButtonObj, and only its first two slots are
		// filled; later code uses only those two.
		scroll_menu = new scrollMenu[scrollButtonObj.Length];
		scroll_menu[0] = scrollButtonObj[0].GetComponent<scrollMenu>();
		scroll_menu[1] = scrollButtonObj[1].GetComponent<scrollMenu>();
		
		// The battle window exists from island 2 or island_id_max 12, but is shown only from
		// island 3 or 2 towers; onUpdate shows it later once those conditions hold.
		bpWin = null;
		if (usrEntry.island_id >= 2
		 || usrEntry.island_id_max >= 12) {
			 bpWin = BPWin.makeBPWin(rootObj, BPWinObj.transform, usrEntry, new BPWin.ButtonClick(battleButton));
			 bpWin.rewriteBP(usrEntry);
			 if (usrEntry.island_id >= 3
			  || usrEntry.tower_num >= 2) {
				bpWin.gameObject.SetActive(true);
			 }
			 else {
				bpWin.gameObject.SetActive(false);
			 }
		}

		DataBase.UsrOption option = UserParameter.Instance.GetOption();
		scroll_menu[0].scrollMenuRedisp(option.scroll_button);
		scroll_menu[1].scrollMenuRedisp(option.scroll_button);
		
		is_open_unit_ui = false;
		
		state   = State.NONE;
		state2  = State2.NONE;
		state3  = State3.NONE;
		
		cout_state = CraneOutState.NONE;
		crane_basket_out_max = 0;
		crane_basket_out_wait = 0;
		
		// Tutorial steps 1 and 9 start in their intro window states; every other step starts in
		// NONE.
		if (usrEntry.tutorial_id < Define.TUTORIAL_END) {
			if (usrEntry.tutorial_id == 1) {
				state = State.TUTORIAL01_BEFORE_WAIT;
			}
			
			if (usrEntry.tutorial_id == 9) {
				state = State.TUTORIAL02_BEFORE_WAIT;
			}
		}
		
		// isBgLoad is already true only when ChangeBackground took the built-in sprite; otherwise
		// the fade-in happens in onUpdate after the bundle loads.
		if (isBgLoad) {
			Module.SetNowLoadingType(0);
			Fade.FadeIn();
		}
		
		tutorial_add_jewel_connect  = 0;
		
		// MainGameReStart has an effect only if the static is_game_stop is still true, for
		// instance when it is left set by an earlier scene.
		MapScrollLock();
		MainGameReStart();
	}

	/// <summary>
	/// Releases effects and every manager; onUpdate calls it just before StartScene.
	/// </summary>
	protected void Release()
	{
		EffectManager.GetInstance().Release();

		PilonManager.Release();
		MaterialManager.Release();
		TemotteManager.Release();
		MineManager.Release();
		TowerManager.Instance.Release();
	}

    /// <summary>
    /// 自動回収
    /// </summary>
    /// <param name="playerId">プレイヤーID</param>
    /// <returns>回収量</returns>
    private int autoCollection(int playerId)
    {
        // Per-minute collection of one formation slot: 0 for an unknown player or any other
        // character; for characters 26 and 27 it is the forge row's recovery at their
        // recovery_level. GET_MATERIAL_CHECK adds it up over four slots.
        int ret = 0;
        DataBase.UsrPlayer player = UserParameter.Instance.GetPlayerFromPlayerID(playerId);
        if (player == null) { return 0; }
        if (player.character_id == 26 || player.character_id == 27)     // ゼルネータⅡ・Ⅲ
        {
            DataBase.MstForgeParam master
                = Parameter.Instance.GetForgeParamByCharIdAndLevelAndType(player.character_id, player.recovery_level);
            ret = (int)master.recovery;
        }
        else { ret = 0; }

        return ret;
    }

	protected override void onUpdate() {
		// ここで背景をロードするのがよさそう
		if (!isBgLoad) {
			// Until the bundle for this ground id is loaded, every frame returns here; ground id
			// 12 uses the "_1" bundle name, as in ChangeBackground.
			DataBase.MstMap map = Parameter.Instance.GetMap(1, UserParameter.Instance.GetEntry().island_id);
			ABMM_OBJECT_STATUS status;
			// 島番号  = 12 は背景画像のファイル名が違うので対応
			if (map.ground_id == 12) {
				status = ABMBufferManager.GetObjectsStatus(string.Format("background{0:00}_1", map.ground_id), bgFileName);
			}
			else {
				status = ABMBufferManager.GetObjectsStatus(string.Format("background{0:00}", map.ground_id), bgFileName);
			}
			// The first loaded object is used as a Texture2D, made into a full-size sprite with
			// pivot (1,1), and then the loading display is hidden and the fade-in starts.
			if (status == ABMM_OBJECT_STATUS.loaded) {
				if (map.ground_id == 12) {
					bgObject = ABMBufferManager.getAnObject(string.Format("background{0:00}_1", map.ground_id), bgFileName, false); 
				}
				else {
					bgObject = ABMBufferManager.getAnObject(string.Format("background{0:00}", map.ground_id), bgFileName, false);
				}
				Texture2D tex = (Texture2D)bgObject[0];
				Sprite sp = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(1, 1));
				ChangeBackgroundEnd(sp);
				isBgLoad = true;
				Module.GetInstance().HideNowLoading(Module.NowLoadingType.CTLD, false);
				Module.SetNowLoadingType(0);
				Fade.FadeIn();
			}
			return ;
		}

		if (mat_text != null) {
			mat_text.text = MaterialManager.GetMaterialCount().ToString();
		}

		// Buttons under the main menu are tappable only once TemotteManager reports the formation
		// change as finished.
		UnityEngine.UI.Button[] sub_menubutton_objs = UnitMenuObj[2].GetComponentsInChildren<Button>();
		foreach (var s in sub_menubutton_objs) {
			if (s != null) {
				if (TemotteManager.IsFormationChangeEnd()) {
					s.interactable = true;
				}
				else {
					s.interactable = false;
				}
			}
		}
		
		// ルーレットの制御,capture⇒ヘッダーということで
		// CAPTURE周辺でヘッダーとルーレットの制御を行っているのでその周辺の制御を追加
		if (state >= State.ROULETTE_START && state <= State.ROULETTE_END) {
			// Roulette states advance before the error checks and the main switch, so they keep
			// moving even on frames where later code returns early.
			RouletteProcess();
		}
		
		EffectManager.GetInstance().Update();

		Vector2 temp = new Vector2();
		Vector2 temp3 = new Vector2();

		// Pending scene change: COMM_WAIT holds until a server callback sets NEXT_SCENE, which
		// starts a fade-out; when the fade ends, players are saved, managers released and the next
		// scene started. homeButton goes COMM_WAIT, then NEXT_SCENE, then NEXT_SCENE_WAIT, then
		// "home".
		if (is_next_scene) {
			if (state == SceneMain.State.COMM_WAIT) {
				return ;
			}

			if (state == State.NEXT_SCENE) {
				Fade.SetFadeMode(1);
				Fade.FadeOut();
				state = State.NEXT_SCENE_WAIT;
			}
			else {
				if (Fade.IsOutEnd()) {
					TemotteManager.PlayersSave();
				    Release();
				    StartScene(next_scene_name, null);
				    is_next_scene = false;
				}
			}
			return ;
		}

		// Reset every frame; later code clears it to block touch handling for the rest of the
		// frame.
		is_scroll_enabled = true;
		
		// Each check returns true if its window reported a server error (every rc leads to the
		// title scene) or still has a connection running; the first true ends the frame.
		if (ErrorCheckTutorial())
		{
			return ;
		}

		if (ErrorCheckUnit())
		{
			return ;
		}
		
		if (ErrorCheckRoulette())
		{
			return ;
		}
		
		if (ErrorCheckGacha(crane_normal_obj))
		{
			return ;
		}
		
		if (ErrorCheckGacha(crane_rare_obj))
		{
			return ;
		}
		
		if (ErrorCheckConfig())
		{
			return ;
		}
		
		if (ErrorCheckBattle())
		{
			return ;
		}
		
		if (ErrorCheckTowerManager())
		{
			return ;
		}
		
		// Only sequence value 99 ends suspend-collect; 0 to 2 fall through unchanged.
		if (is_suspend_collect) {
			switch (suspend_collect_seq) {
			case 0:
				break;
			case 1:
				break;
			case 2:
				break;
			case 99:
				suspend_collect_seq = 0;
				is_suspend_collect  = false;
				break;
			}
		}
		
		// Tutorial step 2 advances to 3 once held materials reach 1000, and the intro window for
		// that step opens.
		if (usrEntry.tutorial_id == 2 && UserParameter.Instance.getMaterial(usrEntry) >= 1000) {
			usrEntry.tutorial_id = 3;
			state = State.TUTORIAL05_BEFORE_WAIT;
			nextState = State.NONE;
		}

		// Step 11 advances to 12 on the first frame the game is running.
		if (usrEntry.tutorial_id == 11 && !is_game_stop) {
			usrEntry.tutorial_id = 12;
			state = State.TUTORIAL03_BEFORE_WAIT;
			nextState = State.NONE;
		}
		
		if (usrEntry.tutorial_id == 14) {		//< 次回で表示(13 → ACTIVE でデータぶっこ抜いて帰ってくる16想定なので実質 02 は表示できない)
			// This runs on every frame while the id is 14; TUTORIAL04_BEFORE_WAIT sets the id to
			// 15 as soon as its window opens, which ends the repeat.
			state = State.TUTORIAL04_BEFORE_WAIT;
			nextState = State.NONE;
		}
		
		// The map stays locked throughout tutorial steps 9 and 10.
		if (usrEntry.tutorial_id == 9 || usrEntry.tutorial_id == 10) {
			MapScrollLock();
		}
		
		//< 島３クリアー時ここでbpWinをアクティブにすれば良いと思う
		if (bpWin != null && usrEntry.tutorial_id >= Define.TUTORIAL_END) {		//< 0のときはto_root
			if (!bpWin.gameObject.activeSelf) {
				usrEntry = UserParameter.Instance.GetEntry();
				if (usrEntry.island_id >= 3
				 || usrEntry.tower_num >= 2
				 || usrEntry.island_id_max >= 12) {
					bpWin.gameObject.SetActive(true);
					bpWin.rewriteBP(usrEntry);
				}
			}
		}

		//< ルーレット
		if (state == SceneMain.State.NONE && !HeadderObj[3].activeSelf) {
			DataBase.UsrItem temoPuni = UserParameter.Instance.GetItemId(Define.ITEM.SPIN);
			if (temoPuni != null
			 && temoPuni.item_num != 0) {
				HeadderObj[3].SetActive(true);
			}
		}
		// Roulette tutorial triggers: TUTORIAL10 when the roulette flag is unset and SPIN is held;
		// TUTORIAL11 when the roulette flag is set, ISLANDOPEN3 is unset, the battle window is
		// visible and island 3 or 2 towers is reached. Each closes an open SceneUnit menu first.
		int roulette_flag = tutorialControl.getTutorialFlag(usrEntry, (int)tutorialControl.Flag.ROULETTE);
		if (state == SceneMain.State.NONE) {
			if (roulette_flag == 0) {
				DataBase.UsrItem temoPuni = UserParameter.Instance.GetItemId(Define.ITEM.SPIN);
				if (temoPuni != null
				 && temoPuni.item_num != 0) {
					if (sceneUnitGameObject != null) {
						sceneUnitObj = sceneUnitGameObject.GetComponent<SceneUnit>();
						sceneUnitObj.menuClose(false);
					}
					state = State.TUTORIAL10_BEFORE_WAIT;
					nextState = State.NONE;
				}
			}
			
			if (bpWin != null) {
				if (bpWin.gameObject.activeSelf) {
					int island3_flag = tutorialControl.getTutorialFlag(usrEntry, (int)tutorialControl.Flag.ISLANDOPEN3);
					if (roulette_flag != 0
				     && island3_flag == 0
				     && usrEntry.island_id >= 2) {
				     	if (usrEntry.island_id >= 3
				         || usrEntry.tower_num >= 2) {
							if (sceneUnitGameObject != null) {
								sceneUnitObj = sceneUnitGameObject.GetComponent<SceneUnit>();
								sceneUnitObj.menuClose(false);
							}
							state = State.TUTORIAL11_BEFORE_WAIT;
							nextState = State.NONE;
				     	}
				     }
				}
			}
		}
		
		// While config or the shop is open, nothing below runs, including the state switch and
		// touch handling.
		if (is_open_config) {
			ConfigAndJewelShopExe();
			return ;
		}
		
		//< メニュー
		if (state3 != State3.NONE) {
			// Icons are shown while any menu state runs and hidden once state3 returns to NONE,
			// with formation info refreshed on hiding.
			if (!is_open_ui) {
				MineManager.ShowIconAll();
				TemotteManager.ShowIconAll();
				is_open_ui = true;
			}
			ActionMenu();
		}
		else {
			if (is_open_ui) {
				MineManager.HideIconAll();
				TemotteManager.HideIconAll();
				TemotteManager.UpdateFormationInServentMasterInfo();
				is_open_ui = false;
			}
		}
		// A held scroll button moves the map 40 units per frame (left +40, right -40) and blocks
		// touch handling for that frame.
		for (int i = 0; i < scroll_menu.Length; ++i) {
			if (scroll_menu[i].gameObject.activeSelf) {
				if (scroll_menu[i].IsLeft()) {
					if (scroll_menu[i].IsPushLeft) {
						is_scroll_enabled = false;
						AddMapScrollPosition(new Vector2(40f, 0f));
					}
				}
				else {
					if (scroll_menu[i].IsPushRight) {
						is_scroll_enabled = false;
						AddMapScrollPosition(new Vector2(-40f, 0f));
					}
				}
			}
		}

		//< ガチャ調整
		if (crane_normal_obj.IsControl() || crane_rare_obj.IsControl()) {
			// While either crane is being worked, the jewel button and the HeadderObj[0] button
			// are disabled.
			hp_mod.JewelButtonDisabled();
			HeadderObj[0].GetComponent<Button>().enabled = false;
		}
		else {
			hp_mod.JewelButtonEnabled();
			HeadderObj[0].GetComponent<Button>().enabled = true;
		}

		// ポップアップが開いている間は、入力を受け付けない
		if (!TowerManager.Instance.IsControl()) {
			// カメラドラッグ中（スクロール中）の場合、次の処理に進まない
			if (is_game_stop 
			 && state2 == State2.NONE
			 && state != State.CAPTURE_IN 
			 && state != State.CAPTURE_IN_WAIT 
			 && state != State.CAPTURE 
			 && state != State.CAPTURE_WAIT 
	         && state != State.CAPTURE_OUT 
			 && state != State.CAPTURE_OUT_WAIT 
			 && state != State.CAPTURE_NEXT
			 && state != State.CAPTURE_NEXT_WAIT
			) {
				// Reached when the game is stopped, no config is open and state is not a capture
				// state; capture stops the game itself, so it must still pass. When TowerManager
				// has control, this check is skipped and scrolling is disabled instead.
				return ;
			}
		}
		else {
			is_scroll_enabled = false;
		}

		Vector2 slide_vec = new Vector2();
		Vector2 target_vec = new Vector2();
		
		switch (state) {
		// NONE runs one branch in priority order: tutorial 13 with 2 or more departures, the first
		// tired-character message, pending time-away materials, a drink request, a tower starting
		// to build, and otherwise the normal game update.
		case State.NONE:
			// フェード中は入力を無視する
			if (!Fade.IsInEnd()) {
				return ;
			}
			
			// Reaching 2 departed characters at step 13 moves to 14, which the check above turns
			// into the TUTORIAL04 window on the next frame.
			if (UserParameter.Instance.GetEntry().tutorial_id == 13 && TemotteManager.GetDepartureServentNum() >= 2) {
				if (sceneUnitGameObject != null) {
					sceneUnitObj = sceneUnitGameObject.GetComponent<SceneUnit>();
					sceneUnitObj.menuClose(false);
				}
				UserParameter.Instance.GetEntry().tutorial_id = 14;
				return ;
			}
			else {
				if (tutorialControl.getTutorialFlag(UserParameter.Instance.GetEntry(), (int)tutorialControl.Flag.RECOVERYMSG) == 0
				 && TemotteManager.GetTiredServentNum() > 0
				) {
					MainGameStop();
					// The managers stay stopped but the flag is cleared, so the early return above
					// does not block the next frame; TUTORIAL_TIRED_WAIT sets it back to true so
					// that MainGameReStart actually runs.
					is_game_stop = false;
					if (sceneUnitGameObject != null) {
						sceneUnitObj = sceneUnitGameObject.GetComponent<SceneUnit>();
						sceneUnitObj.menuClose(false);
					}
					state = State.TUTORIAL_TIRED_WAIT;
					return ;
				}
				else {
					// Resume sends the flow through GET_SERVER_TIME, GET_MATERIAL_CHECK and
					// possibly GET_MATERIAL before coming back to NONE.
					if (getMaterialFlag) {
						getMaterialFlag = false;
						state = State.GET_SERVER_TIME;
						return ;
					}
					else {
						//< ドリンク使用のコネクト追加
						if (is_use_drink_connect) {		// 代用
							UpdateUseDrinkConnect();
							return ;
						}	
						else {
							// Once TowerManager leaves NONE, control moves to TOWER_BUILDING with
							// scrolling and the scroll buttons disabled.
							TowerManager.Instance.TowerUpdate();
							if (TowerManager.Instance.GetState() != TowerManager.State.NONE) {
								is_scroll_enabled = false;
								scrollMenuEnabled(false);
								state = State.TOWER_BUILDING;
								return ;
							}
							else {
								// ユニットメニュー消去演出を行いながら編成チェンジ連携に移行する
								// スケジュール管理をしていることに注意！
								if (state2 == State2.NONE && state3 == State3.NONE && is_open_unit_ui) {
									// Cleared first so that the formation change is applied only
									// once after the unit menu closes.
									is_open_unit_ui = false;
									if (TemotteManager.CheckChangeFormation()) {
										Debug.Log("it's change");
										TemotteManager.ChangeUnitExec();
									}
									TemotteManager.UpdateServentParam();
								}

								UpdateBoostImage();
								// A pilon change updates the side limit used by collecting
								// characters.
								if (PilonManager.UpdateChange()) {
									TemotteManager.UpdateCollectCharaSideLimit();
								}
								MineManager.MineUpdate();
								TemotteManager.TemotteUpdate();
								
								UpdateHitMaterial();
							}
						}
					}
				}
			}
			break;
		
		// Each tutorial pair works the same way: _WAIT waits for the fade, opens the window and
		// slides the scroll buttons out; _WAIT2 polls until the window closes, releases it,
		// advances tutorial_id and moves to TUTORIAL_WAIT to send it.
		case State.TUTORIAL01_BEFORE_WAIT:
			// フェード中は入力を無視する
			if (!Fade.IsInEnd()) {
				return ;
			}

			if (usrEntry.tutorial_id == 1) {
				TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 20);		//< 裏表の未実装のため、固定(ID = 何度処理２０

				scrollMenuOut();
				state = State.TUTORIAL01_BEFORE_WAIT2;
				nextState = State.NONE;
			}
			
			break;
		
		case State.TUTORIAL01_BEFORE_WAIT2:
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				
				scrollMenuIn();
				usrEntry.tutorial_id = 2;
				state = State.TUTORIAL_WAIT;
			}
			break;
		
		case State.TUTORIAL05_BEFORE_WAIT:
			// フェード中は入力を無視する
			if (!Fade.IsInEnd()) {
				return ;
			}

			TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 30);		//< 裏表の未実装のため、固定
			TutorialWinObject.setFinger(dispFinger);

			scrollMenuOut();
			state = State.TUTORIAL05_BEFORE_WAIT2;
			nextState = State.NONE;
			
			break;
		
		case State.TUTORIAL05_BEFORE_WAIT2:
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				
				scrollMenuIn();
				usrEntry.tutorial_id = 3;
				state = State.TUTORIAL_WAIT;
			}
			break;
		
		case State.TUTORIAL02_BEFORE_WAIT:
			// フェード中は入力を無視する
			if (!Fade.IsInEnd()) {
				return ;
			}
			
			// This window sits at y -290 and locks the map; its close leaves tutorial_id
			// unchanged.
			TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 90);		//< 裏表の未実装のため、固定
			TutorialWinObject.setPosition(new Vector2(0f, -290f));
			
			MapScrollLock();
			scrollMenuOut();
			state = State.TUTORIAL02_BEFORE_WAIT2;
			nextState = State.NONE;
			
			break;
		
		case State.TUTORIAL02_BEFORE_WAIT2:
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				
				state = State.TUTORIAL_WAIT;
			}
			break;
		
		case State.TUTORIAL03_BEFORE_WAIT:
			// フェード中は入力を無視する
			if (!Fade.IsInEnd()) {
				return ;
			}
			
			TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 110);		//< 裏表の未実装のため、固定
			TutorialWinObject.setFinger(dispFinger);
			TutorialWinObject.setMainMenuControl(mainMenuControl);
			
			scrollMenuOut();
			mmcStatus = 0;
			state = State.TUTORIAL03_BEFORE_WAIT2;
			nextState = State.NONE;
			break;
		
		case State.TUTORIAL03_BEFORE_WAIT2:
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				
				scrollMenuIn();
				usrEntry.tutorial_id = 13;
				state = State.TUTORIAL_WAIT;
			}
			break;
		
		case State.TUTORIAL04_BEFORE_WAIT:
			// フェード中は入力を無視する
			if (!Fade.IsInEnd()) {
				return ;
			}
			
			TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 120);		//< 裏表の未実装のため、固定
			TutorialWinObject.setFinger(dispFinger);
			TutorialWinObject.setMainMenuControl(mainMenuControl);

			scrollMenuOut();
			// The id is set to 15 as soon as the window opens, so the step-14 check in onUpdate
			// stops re-entering this state.
			usrEntry.tutorial_id = 15;
			state = State.TUTORIAL04_BEFORE_WAIT2;
			nextState = State.NONE;
			break;
		
		case State.TUTORIAL04_BEFORE_WAIT2:
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				
				scrollMenuIn();
				// The final step sends 300 jewels with TUTORIAL_END; the success callback adds
				// them to the local entry.
				tutorial_add_jewel_connect = 300;
				usrEntry.tutorial_id = Define.TUTORIAL_END;
				state = State.TUTORIAL_WAIT;
			}
			break;

		// Roulette-related windows stop TowerManager while shown; closing them sets a tutorial
		// flag and sends the flag list through TUTORIAL_LIST_WAIT, which sends no jewels.
		case State.TUTORIAL10_BEFORE_WAIT:
			// フェード中は入力を無視する
			if (!Fade.IsInEnd()) {
				return ;
			}
			
			TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 300);		//< 裏表の未実装のため、固定
			TutorialWinObject.setFinger(dispFinger);
			TutorialWinObject.setMainMenuControl(mainMenuControl);

			scrollMenuOut();
			TowerManager.Instance.ExeStop();
			state = State.TUTORIAL10_BEFORE_WAIT2;
			nextState = State.NONE;
			break;
		
		case State.TUTORIAL10_BEFORE_WAIT2:
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				
				scrollMenuIn();
				TowerManager.Instance.ExeStart();
				tutorialControl.setTutorialFlag(usrEntry, (int)tutorialControl.Flag.ROULETTE);
				
				state = State.TUTORIAL_LIST_WAIT;
			}
			break;
		
		case State.TUTORIAL11_BEFORE_WAIT:
			// フェード中は入力を無視する
			if (!Fade.IsInEnd()) {
				return ;
			}
			
			TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 310);		//< 裏表の未実装のため、固定
			TutorialWinObject.setFinger(dispFinger);
			TutorialWinObject.setMainMenuControl(mainMenuControl);

			scrollMenuOut();
			TowerManager.Instance.ExeStop();
			state = State.TUTORIAL11_BEFORE_WAIT2;
			nextState = State.NONE;
			break;
		
		case State.TUTORIAL11_BEFORE_WAIT2:
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				
				scrollMenuIn();
				TowerManager.Instance.ExeStart();
				tutorialControl.setTutorialFlag(usrEntry, (int)tutorialControl.Flag.ISLANDOPEN3);
				
				state = State.TUTORIAL_LIST_WAIT;
			}
			break;
		
		// Sends once and parks in TUTORIAL_WAIT2; the success callback sets state to nextState,
		// which the trigger sites have set to NONE.
		case State.TUTORIAL_WAIT:
			UpdateTutorialData();
			state = State.TUTORIAL_WAIT2;
			break;
			
		case State.TUTORIAL_WAIT2:
			break;

		case State.TUTORIAL_LIST_WAIT:
			UpdateTutorialData2();
			state = State.TUTORIAL_LIST_WAIT2;
			break;
			
		case State.TUTORIAL_LIST_WAIT2:
			break;

		// The window opens with the game restarted, so the tired characters remain visible; on
		// close the RECOVERYMSG flag is set so this message is shown only once.
		case State.TUTORIAL_TIRED_WAIT:
			TutorialWinObject = TutorialWin.MakeTutorialWindow(rootObj.transform, 130);		//< 裏表の未実装のため、固定
			// Forced to true so that MainGameReStart gets past its guard after the NONE branch
			// stopped managers and cleared the flag.
			is_game_stop = true;
			MainGameReStart();
			state = State.TUTORIAL_TIRED_WAIT2;
			break;
			
		case State.TUTORIAL_TIRED_WAIT2:
			if (!TutorialWinObject.IsActiveAndEnabled()) {
				TutorialWinObject.Release();
				
				tutorialControl.setTutorialFlag(usrEntry, (int)tutorialControl.Flag.RECOVERYMSG);
				TemotteManager.UpdateRecoveryPanelAll();				
				state = State.TUTORIAL_WAIT;
			}
			break;
			
		// Slides the menus, header button and battle window out over MENU_MOVE_TIME2 frames, stops
		// the game, hides the roulette button and drops any open menu wait state.
		case State.CAPTURE_OUT:
			moveObject2[0].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveY, UnitMenuObj[0], CapturePos, MENU_MOVE_TIME2);

			RectTransform rt_img;
			rt_img = HeadderObj[0].GetComponent<RectTransform>();
			temp.x = rt_img.anchoredPosition.x;
			temp.y = rt_img.anchoredPosition.y;
			
			//< 容量が 64kb程度に爆発するので変数に移動
			rt_img = MenuObj[0].GetComponent<RectTransform>();
			slide_vec.y = rt_img.anchoredPosition.y;
	
			target_vec.y = -568f;
			temp3.y = slide_vec.y;
			temp3.x = temp.x / (temp.y - target_vec.y) * (temp3.y - target_vec.y);
			temp3.x = temp.x;
			temp3.y = slide_vec.y;
			
			// The header button moves from its current position to its own x at MenuObj[0]'s y.
			moveObject2[1].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, temp, temp3, MENU_MOVE_TIME2);
			
			moveObject2[2].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, UnitMenuObj[2], fieldMenuBackMenuPos, MENU_MOVE_TIME2);

			if (bpWin != null) {
				if (bpWin.gameObject.activeSelf) {
					moveObject2[3].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier
																	  , SE.Utility.MovePosition.MoveDirection.MoveY
																	  , bpWin.gameObject
																	  , battleWinBackMenuPos
																	  , MENU_MOVE_TIME2);
				}
			}

			scrollMenuOut();
			MainGameStop();
			if (state3 == State3.MENU_WAIT || state3 == State3.UNIT_MENU_WAIT) {
				state3  = State3.NONE;
			}

			HeadderObj[3].GetComponent<RouletteButton>().DispOut();
			state = State.CAPTURE_OUT_WAIT;
			break;
		
		// Completion is judged on tween [0] alone; the other tweens share its duration and are
		// stepped alongside it.
		case State.CAPTURE_OUT_WAIT:
			if (moveObject2[0].IsMoveEnd()) {
				HeadderObj[1].SetActive(false);
				state = State.CAPTURE;
			}
			else {
				moveObject2[0].CalcMoveValueGameObject();

				temp = moveObject2[1].CalcMoveValue();
				rt_img = HeadderObj[0].GetComponent<RectTransform>();
				rt_img.anchoredPosition = new Vector2(temp.x, temp.y);
				
				moveObject2[2].CalcMoveValueGameObject();
				
				if (bpWin != null) {
					if (bpWin.gameObject.activeSelf) {
						moveObject2[3].CalcMoveValueGameObject();
					}
				}
			}
			break;

		// Screenshot starts once the menus are out; HeadderObj[1] stays hidden until the capture
		// finishes, so it is left out of the image.
		case State.CAPTURE:
			SNSCapture.Instance.StartCaptureScreenshot();
			
			state = State.CAPTURE_WAIT;
			break;
			
		case State.CAPTURE_WAIT:
			if (SNSCapture.Instance.IsFinishCaptureScreenshot()) {
				HeadderObj[1].SetActive(true);
				state = State.CAPTURE_NEXT;
			}
			break;

		// Opens the capture menu with the current material count; when it closes, CAPTURE_IN
		// slides everything back.
		case State.CAPTURE_NEXT:
			CaptureMenuObj.SetActive(true);
	        captureMenu = CaptureMenuObj.GetComponent<CaptureMenu>();
			captureMenu.Initialize();
	        captureMenu.SetMaterialText(UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()), true);
			captureMenu.SetErrorMask(CaptureMenuMask);
			state = State.CAPTURE_NEXT_WAIT;
			break;
		
		case State.CAPTURE_NEXT_WAIT:
			if (!captureMenu.IsActiveAndEnabled()) {
				NotCaptureObj.SetActive(false);
				state = State.CAPTURE_IN;
				nextState = State.NONE;
			}
			break;

		// Slides UnitMenuObj[0] to its layout y at the current x, the header button to
		// BackupMenuPos[0], UnitMenuObj[2] to BackupMenuPos[4] and the battle window to y 0, then
		// brings the scroll buttons and header panel back in.
		case State.CAPTURE_IN:
			RectTransform rt_backup;
			rt_backup = UnitMenuObj[0].GetComponent<RectTransform>();
			temp.x = rt_backup.anchoredPosition.x;
			temp.y = rt_backup.anchoredPosition.y;
			temp3.x = temp.x;
			temp3.y = BackupMenuPos[2].y;
			moveObject2[0].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, temp, temp3, MENU_MOVE_TIME2);

			rt_backup = HeadderObj[0].GetComponent<RectTransform>();		//< ボタンのリングの容量が宇宙のため変数に分ける
			temp.x = rt_backup.anchoredPosition.x;
			temp.y = rt_backup.anchoredPosition.y;
			temp3.x = BackupMenuPos[0].x;
			temp3.y = BackupMenuPos[0].y;
			
			moveObject2[1].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, temp, temp3, MENU_MOVE_TIME2);
			
			rt_img = UnitMenuObj[2].GetComponent<RectTransform>();
			temp.x = rt_img.anchoredPosition.x;
			temp.y = rt_img.anchoredPosition.y;
			rt_img = MenuObj[0].GetComponent<RectTransform>();
			temp3.x = BackupMenuPos[4].x;
			temp3.y = BackupMenuPos[4].y;
			moveObject2[2].SetMoveValue(SE.Utility.MovePosition.MoveState.MoveLinier, temp, temp3, MENU_MOVE_TIME2);
            
            if (bpWin != null) {
				if (bpWin.gameObject.activeSelf) {
					moveObject2[3].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier
																	  , SE.Utility.MovePosition.MoveDirection.MoveY
																	  , bpWin.gameObject
																	  , new Vector2(0f, 0f)
																	  , MENU_MOVE_TIME2);
				}
			}

			scrollMenuIn();
			hp_mod.HeaderPanelIn();
			
			HeadderObj[3].GetComponent<RouletteButton>().DispIn();
			state = State.CAPTURE_IN_WAIT;
			break;
			
		// When tween [0] finishes, the game restarts and state returns to NONE.
		case State.CAPTURE_IN_WAIT:
			if (moveObject2[0].IsMoveEnd()) {
				MainGameReStart();
				state = State.NONE;
			}
			else {
				temp = moveObject2[0].CalcMoveValue();
				rt_backup = UnitMenuObj[0].GetComponent<RectTransform>();
				rt_backup.anchoredPosition = new Vector2(temp.x, temp.y);

				temp = moveObject2[1].CalcMoveValue();
				rt_backup = HeadderObj[0].GetComponent<RectTransform>();
				rt_backup.anchoredPosition = new Vector2(temp.x, temp.y);

				temp = moveObject2[2].CalcMoveValue();
				rt_img = UnitMenuObj[2].GetComponent<RectTransform>();
				rt_img.anchoredPosition = new Vector2(temp.x, temp.y);
				
				if (bpWin != null) {
					if (bpWin.gameObject.activeSelf) {
						moveObject2[3].CalcMoveValueGameObject();
					}
				}
			}

			break;
			
		// Missing storage permission shows a popup; closing it goes to CAPTURE_IN, and there
		// MainGameReStart does nothing if the game was never stopped.
		case State.CAPTURE_NOT_PERMISSION:
			popup_permission = PopupWindow.MakePopupWindow(rootObj.transform);
			popup_permission.Initialize("ファイルへのアクセスが許可されていません", 0, 3, 0, null, "");
			state = State.CAPTURE_NOT_PERMISSION_WAIT;
			break;
	
		case State.CAPTURE_NOT_PERMISSION_WAIT:
			if (!popup_permission.IsActiveAndEnabled()) {
				state = State.CAPTURE_IN;
				Destroy(popup_permission.gameObject);
				popup_permission = null;
			}
			break;
		case State.CAPTURE_NOT_PERMISSION_CONFIRM:
			break;

		// Waits for the fade, then asks the server for BP; the success callback moves to
		// GET_MATERIAL_CHECK.
		case State.GET_SERVER_TIME:
			// フェード中は入力を無視する
			if (Fade.IsInEnd()) {
				state = State.GET_SERVER_TIME_WAIT;
				GetServerTimeFromBP();
			}
			break;
			
		case State.GET_SERVER_TIME_WAIT:
			break;
			
		// State falls back to NONE unless enough time has passed. With a rate of 3 per minute and
		// 250 seconds away, 250/60 = 4 whole minutes gives 12 materials; under 60 seconds gives no
		// popup.
		case State.GET_MATERIAL_CHECK:
			state = State.NONE;
            DataBase.UsrFormation usrFormation = UserParameter.Instance.GetFormation(0);
            int checkPer1min = autoCollection(usrFormation.player_id_1)
                             + autoCollection(usrFormation.player_id_2)
                             + autoCollection(usrFormation.player_id_3)
                             + autoCollection(usrFormation.player_id_4);
            
            //< 要素数があるければチェックする
            if (checkPer1min != 0) {
				// addMaterial is replaced by the value saved in SuspendParam.
				SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
				TimeSpan tsX = SE.NetClient.ServerControl.Instance.ServerTime - sp.FinalTime;
				passTime = (int)tsX.TotalSeconds;
	            
	            //< 60秒以下は関係なし
	            if (passTime >= 60) {
					state = State.GET_MATERIAL;
	                getMaterialCount = (passTime/60) * checkPer1min;
	            }
				UserParameter.Instance.SetSuspendParameter(sp);
				
				//< サーバーから取って来た資材を追加
				UserParameter.Instance.addMaterial = sp.addMaterial;
			}
			break;
		
		// Shows the count; accepting the popup calls getMaterial, which adds it to pending
		// materials.
		case State.GET_MATERIAL:
			popupObject = PopupObj[0].GetComponent<PopupWindow>();
            popupObject.Initialize(
                "『毎日こつこつ俺タワー』を離れている間に" + getMaterialCount + "個の資材を取得しました",
                1,
                1,
                0,
                new popupExec(getMaterial),
                ""
            );
			
			// FinalTime is moved to now, so the next resume counts only from this point.
			SuspendParam sp_final = UserParameter.Instance.GetSuspendParameter();
			sp_final.FinalTime = SE.NetClient.ServerControl.Instance.ServerTime;
			UserParameter.Instance.SetSuspendParameter(sp_final);
			
			state = State.GET_MATERIAL_WAIT;
			break;
			
		case State.GET_MATERIAL_WAIT:
			if (!popupObject.IsActiveAndEnabled()) {
				state = State.NONE;
			}
			break;
		
		// When TowerUpdate returns true, the scene changes to "episode" if an episode is in
		// progress and to "home" otherwise; with state NONE, onUpdate skips the FadeOut call and
		// waits directly for Fade.IsOutEnd.
		case State.TOWER_BUILDING:
			if (TowerManager.Instance.TowerUpdate()) {
				if (UserParameter.Instance.GetSuspendParameter().EpisodeId != 0 ) {		//< エピソードを開始していたら
					next_scene_name = "episode";
				}
				else {
					next_scene_name = "home";
				}
				
				is_next_scene = true;
				state   = State.NONE;
				scrollMenuEnabled(true);
				return ;
			}
			else {
				if (TowerManager.Instance.GetState() == TowerManager.State.NONE) {
					scrollMenuEnabled(true);
					state   = State.NONE;
				}
			}
			break;
		}
		// The material count is refreshed on every frame that reaches the end of onUpdate.
		if (ump_mod != null) {
	        ump_mod.SetMaterialText(UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()), false);
		}
	}
	
	private void UpdateHitMaterial() {
		//< メニュー消去中とか移動中は操作できない
		if (!is_scroll_enabled) {
			// While scrolling is disabled, touch handling is reset: finger hidden, mode NONE,
			// inertia and positions zeroed.
			if (finger_ball.activeSelf) {
				finger_ball.SetActive(false);
			}
			tap_mode       = TAP_MODE.NONE;
			is_inertia     = false;
			accell_inertia.x   = 0;
			first_tap_pos.x    = 0;
			first_tap_pos.y    = 0;
			bef_tap_pos.x      = 0;
			bef_tap_pos.y      = 0;
			
			return ;
		}

		//< タップで移動中は慣性スクロールはキャンセル
		if (is_inertia) {
			// Inertia moves the map and decays by 0.925 each frame, stopping inside ±0.1; a start
			// of 20 takes about 68 frames to stop.
			GetInstance().MapScrollLock();

			// スクロール中もタップ反応
			GetInstance().AddMapScrollPosition(accell_inertia);
			
			accell_inertia.x *= 0.925f;
			
			if (-0.1f <= accell_inertia.x && accell_inertia.x <= 0.1f) {
				accell_inertia.x = 0;
				is_inertia = false;
			}
		}
			
		// On touch-down the finger ball is placed at the touch point in ui_canvas local space,
		// then UpdateTapMode decides between collecting and scrolling.
		if (Input.GetMouseButtonDown(0)) {
			finger_ball.SetActive(true);
			finger_ball.GetComponent<RectTransform>().sizeDelta = new Vector2(128, 128);
			
			Vector2 outPositon;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(ui_canvas.GetComponent<RectTransform>(),
		                         Input.mousePosition, 
		                         Camera.main, 
		                         out outPositon
			);
			finger_ball.transform.localPosition = outPositon;
			
			//< カメラ移動を行うか指を地面で移動させるかを決める
			UpdateTapMode();

			//< 資材の合致を決める
			if (tap_mode == TAP_MODE.COLLECT_MODE) {
				Debug.Log("tap_mode : COLLECT_MODE");
				finger_ball.GetComponent<Image>().enabled = true;
			}
			else {
				if (tap_mode == TAP_MODE.SCROLL_MODE) {
					Debug.Log("tap_mode : SCROLL_MODE");

					is_inertia      = false;
					accell_inertia  = Vector2.zero;
					scrollMenuEnabled(false);
					finger_ball.GetComponent<Image>().enabled = false;
				}
			}
			first_tap_pos = finger_ball.transform.localPosition;
			bef_tap_pos   = first_tap_pos;
		}
		else {
			if (Input.GetMouseButton(0)) {
				// bef_tap_pos keeps last frame's position, so scroll and inertia use the change
				// per frame.
				bef_tap_pos = finger_ball.transform.localPosition;
				
				Vector2 outPositon;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(ui_canvas.GetComponent<RectTransform>(),
			                         Input.mousePosition, 
			                         Camera.main, 
			                         out outPositon
				);
				finger_ball.transform.localPosition = outPositon;
			}
			else {
				//< 慣性計算
				if (tap_mode == TAP_MODE.SCROLL_MODE) {
					// On release after a drag, inertia starts from the last frame's movement times
					// 0.925; a final move of 20 units starts it at 18.5.
					is_inertia = true;
					accell_inertia = new Vector2((finger_ball.transform.localPosition.x - bef_tap_pos.x) * 0.925f
												, 0
					);
					
					//< 移動終了時に戻す
					scrollMenuEnabled(true);
				}
				finger_ball.SetActive(false);
				tap_mode = TAP_MODE.NONE;
			}
		}
		
		// While collecting, any collectable material within 0.1 + 0.5 world units of the finger is
		// collected on each frame of the drag.
		if (tap_mode == TAP_MODE.COLLECT_MODE) {
			//< 資材取得処理
			if (finger_ball.activeInHierarchy) {
				if (material_obj.transform.childCount > 0) {
					foreach (Transform tr in material_obj.GetComponentsInChildren<Transform>()) {
						MaterialObject material = tr.GetComponent<MaterialObject>();
						
						if (material == null) {
							continue ;
						}
						
						//< 現在ワークが無ければ一致を見る必要なし
						if (!material.IsCollect()) {
							continue ;
						}
						
						// Touch-down used a 0.25 finger radius, so starting a collect needs a
						// closer hit than continuing one.
						if (IsHitCircle(tr.position, 0.1f, finger_ball.transform.position, 0.5f)) {
							material.Collect();
						}
					}
				}
			}
		}
		else {
			if (tap_mode == TAP_MODE.SCROLL_MODE) {
				// Scroll mode adds the finger's x movement since last frame to the map position
				// through the clamped setter.
				Vector2 scroll_value = GetMapScrolPos();
				scroll_value.x += finger_ball.transform.localPosition.x - bef_tap_pos.x;
				GetInstance().MapScrollLock();
				GetInstance().SetMapScrollPosition(scroll_value);
			}
		}
	}
	
	/// <summary>
	/// COLLECT_MODE if any collectable material is within 0.1 + 0.25 = 0.35 world units of the
	/// finger; otherwise SCROLL_MODE.
	/// </summary>
	public void UpdateTapMode()
	{
		if (material_obj.transform.childCount > 0) {
			foreach (Transform tr in material_obj.GetComponentsInChildren<Transform>()) {
				MaterialObject material = tr.GetComponent<MaterialObject>();
				
				if (material == null) {
					continue ;
				}
				
				//< 現在ワークが無ければ一致を見る必要なし
				if (!material.IsCollect()) {
					continue ;
				}

				if (IsHitCircle(tr.position, 0.1f, finger_ball.transform.position, 0.25f)) {
					tap_mode = TAP_MODE.COLLECT_MODE;
					return ;
				}
			}
		}
		
		tap_mode = TAP_MODE.SCROLL_MODE;
		return ;
	}

	/// <summary>
	/// Creates the menu controllers on new GameObjects and destroys them once their SceneUnit
	/// deactivates; MENU_CLOSE passes through nextState3 to chain one menu into another.
	/// </summary>
	private void ActionMenu() {
		switch (state3) {
		// Unit menu uses mode 1, with a ServentImgControl showing the character in formation slot
		// 1.
		case State3.UNIT_MENU:
			is_open_unit_ui = true;
			int[] formId;
			DataBase.UsrFormation formNum = UserParameter.Instance.GetFormation(0);
			formId = new int[]{formNum.player_id_1,
								formNum.player_id_2,
								formNum.player_id_3,
								formNum.player_id_4
			};	
			
			SICObject = new GameObject("sic_object");
			SICObject.AddComponent<ServentImgControl>();
			ServentImgControl sic = SICObject.GetComponent<ServentImgControl>();
			sic.Initialize(serventImg, true);
			sic.SetServentImage2(UserParameter.Instance.GetPlayerFromPlayerID(formId[0]).character_id);

			sceneUnitGameObject = new GameObject("object");
			sceneUnitGameObject.AddComponent<SceneUnit>();
			sceneUnitObj = sceneUnitGameObject.GetComponent<SceneUnit>();
			sceneUnitObj.Init(1, UnitMenuObj, unitMenuButtonObj, SubObj, ssv, TextObject, formId[0], sic, hp_mod, ump_mod, rootObj,
										msvRect, MenuFade, HeadderObj, MenuObj, PopupObj, scrollButtonObj);
			sceneUnitObj.setMenuPos(BackupMenuPos[4]);
			
			state3 = State3.UNIT_MENU_WAIT;
			break;
			
		// When the menu closes itself, its objects are destroyed and state3 returns to NONE.
		case State3.UNIT_MENU_WAIT:
			if (!sceneUnitObj.IsActiveAndEnabled()) {
				Destroy(sceneUnitGameObject);
				if (SICObject != null) {
					Destroy(SICObject);
					SICObject = null;
				}
				state3 = State3.NONE;
			}
			break;
		
		// Main menu uses mode 2 with the cranes passed in and the servant icons of ssv[1] cleared.
		case State3.MENU:
			sceneUnitGameObject = new GameObject("object");
			sceneUnitGameObject.AddComponent<SceneUnit>();
			sceneUnitObj = sceneUnitGameObject.GetComponent<SceneUnit>();
			sceneUnitObj.Init(2, UnitMenuObj, unitMenuButtonObj, SubObj, ssv, TextObject, 0, null, hp_mod, ump_mod, rootObj,
										msvRect, null, HeadderObj, MenuObj, PopupObj, scrollButtonObj);
			sceneUnitObj.gachaEnable(crane_normal, crane_rare);
			sceneUnitObj.setMenuPos(BackupMenuPos[4]);
			ssv[1].RemoveServentIconAll();
			
			state3 = State3.MENU_WAIT;
			break;
			
		case State3.MENU_WAIT:
			if (!sceneUnitObj.IsActiveAndEnabled()) {
				Destroy(sceneUnitGameObject);
				if (SICObject != null) {
					Destroy(SICObject);
					SICObject = null;
				}
				state3 = State3.NONE;
			}
			break;
			
		// Passes true to menuClose when another menu opens next, false when closing to NONE.
		case State3.MENU_CLOSE:
			if (nextState3 == State3.UNIT_MENU || nextState3 == State3.MENU) {
				sceneUnitObj.menuClose(true);
			}
			else {
				sceneUnitObj.menuClose(false);
			}
			state3 = State3.MENU_CLOSE_WAIT;
			break;
			
		case State3.MENU_CLOSE_WAIT:
			if (!sceneUnitObj.IsActiveAndEnabled()) {
				Destroy(sceneUnitGameObject);
				if (SICObject != null) {
					Destroy(SICObject);
					SICObject = null;
				}
				state3 = nextState3;
			}
			break;
		// タップとかするとルーレットが終了しても状態まで戻らなくなる問題が出てきたので修正
		// 上記は、7の状態で入力を受け付けてそこから、8に移動を行うために発生したので、このメニュー消しの場面においては
		// 入力を受け付けないように修正
		case State3.MENU_ERASE:
			// バックアップ作成
			tempBackupPos[0].x = UnitMenuObj[0].GetComponent<RectTransform>().anchoredPosition.x;
			tempBackupPos[0].y = UnitMenuObj[0].GetComponent<RectTransform>().anchoredPosition.y;
			tempBackupPos[2].x = UnitMenuObj[2].GetComponent<RectTransform>().anchoredPosition.x;
			tempBackupPos[2].y = UnitMenuObj[2].GetComponent<RectTransform>().anchoredPosition.y;

			// Current positions are saved in tempBackupPos before sliding out, so MENU_APEAR can
			// return UnitMenuObj[2] to the same place.
			unitMoveObject[0].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveY, UnitMenuObj[0], CapturePos2, MENU_MOVE_TIME2);
			unitMoveObject[2].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, UnitMenuObj[2], fieldMenuBackMenuPos, MENU_MOVE_TIME2);
			
			state3 = State3.MENU_ERASE_WAIT;
			break;
			
		case State3.MENU_ERASE_WAIT:
			if (unitMoveObject[0].IsMoveEnd()) {
				state3 = State3.NONE;
			}
			else {
				unitMoveObject[0].CalcMoveValueGameObject();
				unitMoveObject[2].CalcMoveValueGameObject();
			}
			break;
			
		// y is first snapped to the main-menu y, then the slide on x goes back to the saved
		// position.
		case State3.MENU_APEAR:
			//< ガチャテキストが紛れ混んでいるなら正せ(なんとなくこっちに)
			UnitMenuObj[2].GetComponent<RectTransform>().anchoredPosition = new Vector2(UnitMenuObj[2].GetComponent<RectTransform>().anchoredPosition.x, mainMenuBackMenuPos.y);
			unitMoveObject[2].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, UnitMenuObj[2], tempBackupPos[2], MENU_MOVE_TIME2);
			
			state3 = State3.MENU_APEAR_WAIT;
			break;
			
		case State3.MENU_APEAR_WAIT:
			if (unitMoveObject[2].IsMoveEnd()) {
				state3 = State3.NONE;
			}
			else {
				unitMoveObject[2].CalcMoveValueGameObject();
			}
			break;
		}
	}
	
	/// <summary>
	/// Roulette flow: slide the menus out, open the window, slide back when it closes, then restore
	/// backup_state.
	/// </summary>
	private void RouletteProcess()
	{
		switch (state) {
		// Stops the game and slides UnitMenuObj[0] and UnitMenuObj[2] out; HeadderObj[1] is hidden
		// once tween [0] ends.
		case State.ROULETTE_BEFORE:
			scrollMenuDispFlag = IsScrollMenuDisp();
			MainGameStop();

			scrollMenuOut();
			moveObject2[0].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveY, UnitMenuObj[0], CapturePos2, MENU_MOVE_TIME2);
			moveObject2[2].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, UnitMenuObj[2], fieldMenuBackMenuPos, MENU_MOVE_TIME2);

			state = State.ROULETTE_BEFORE_WAIT;
			break;
		
		case State.ROULETTE_BEFORE_WAIT:
			if (moveObject2[0].IsMoveEnd()) {
				HeadderObj[1].SetActive(false);

				state = State.ROULETTE_START;
			}
			else {
				moveObject2[0].CalcMoveValueGameObject();
				moveObject2[2].CalcMoveValueGameObject();
			}
			break;
			
		case State.ROULETTE_START:
			rouletteWin = RouletteWin.MakeRouletteWindow(rootObj.transform.Find("RouletteParent"));
			
			state = State.ROULETTE_START_WAIT;
			break;
		
		// When the window closes, UnitMenuObj[2] slides back to its layout position, and the
		// roulette button hides if no SPIN remains.
		case State.ROULETTE_START_WAIT:
			if (!rouletteWin.IsActiveAndEnabled()) {
				//< ガチャテキストが紛れ混んでいるなら正せ
				UnitMenuObj[2].GetComponent<RectTransform>().anchoredPosition = new Vector2(UnitMenuObj[2].GetComponent<RectTransform>().anchoredPosition.x, mainMenuBackMenuPos.y);
				moveObject2[2].SetMoveValueForGameObjectNowPosition(SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, UnitMenuObj[2], BackupMenuPos[4], MENU_MOVE_TIME2);
				
				scrollMenuIn();
				DataBase.UsrItem temoPuni = UserParameter.Instance.GetItemId(Define.ITEM.SPIN);
				if (temoPuni.item_num == 0) {
					HeadderObj[3].SetActive(false);
				}
				state = State.ROULETTE_END_WAIT;
			}
			break;

		// After the slide, state2 and state3 are cleared as well, and recovery panels are
		// refreshed.
		case State.ROULETTE_END_WAIT:
			if (moveObject2[2].IsMoveEnd()) {
				HeadderObj[1].SetActive(true);

				MainGameReStart();
				//< メニュー処理に戻る
				state = backup_state;
				state2 = State2.NONE;
				state3 = State3.NONE;

				TemotteManager.UpdateRecoveryPanelAll();
			}
			else {
				moveObject2[2].CalcMoveValueGameObject();
			}
			
			break;
		}
	}
	
	/// <summary>
	/// Header and material texts are rewritten at the start of every frame while config or the shop
	/// is open.
	/// </summary>
	private void ConfigAndJewelShopExe() {
		rewriteInformation();
		switch (state2) {
		case State2.CONFIG_IN:
			configObject = ConfigWin.makeConfigWin(configRootObj.transform, configMask, configGameObject, true);
			configObject.setScrollButton(scrollButtonObj);
			// The stop state before config is kept, so closing config does not restart a game that
			// was already stopped, such as during capture.
			is_game_stop_old = is_game_stop;
			MainGameStop();
			state2 = State2.CONFIG_IN_WAIT;
			break;
		
		case State2.CONFIG_IN_WAIT:
			if (!configObject.IsActiveAndEnabled()) {
				Destroy(configObject.gameObject);
				if (is_game_stop_old) {
					MainGameStop();
				}
				else {
					MainGameReStart();
				}
				is_open_config = false;
				state2 = State2.NONE;
			}
			break;
			
		// The shop object is found on shopGameObject[1] and gets buyMoneyButton as its purchase
		// callback.
		case State2.JEWEL_SHOP_IN:
			jewelShopObject = shopGameObject[1].GetComponent<JewelShop>();
			jewelShopObject.Initialize(UserParameter.Instance.GetEntry(), buyMoneyButton);
			state2 = State2.JEWEL_SHOP_IN_WAIT_BEFORE;
			break;
		
		// Buttons are re-enabled here; every purchase path comes back to this state.
		case State2.JEWEL_SHOP_IN_WAIT_BEFORE:
			jewelShopObject.ButtonDisable(false);
			state2 = State2.JEWEL_SHOP_IN_WAIT;
			break;
		
		case State2.JEWEL_SHOP_IN_WAIT:
			hp_mod.SetOrbText(usrEntry.game_orb, false);
			hp_mod.SetJewelText(usrEntry.game_jewel + usrEntry.social_jewel, false);
			ump_mod.SetMaterialText(UserParameter.Instance.getMaterial(usrEntry), false);
			if (!jewelShopObject.IsActiveAndEnabled()) {
			   MapScrollUnLock();
				is_open_config = false;
				state2 = State2.NONE;
			}
			break;
		
		// Finds the shop row for the tapped id; an unknown id goes straight back to the shop.
		case State2.JEWEL_SHOP_BUY_BEFORE:
			jewelShopData = null;
			foreach (DataBase.MstSocialMoneyShop sms in mstSocialMoneyShop) {
				if (sms.social_money_shop_id == BuyShopId
				) {
					jewelShopData  = sms;
					break;
				}
			}
			if (jewelShopData == null) {
				state2 = State2.JEWEL_SHOP_IN_WAIT_BEFORE;
			}
			else {
				// The confirm popup disables the shop buttons; jewelShopConfirm sets nextState2
				// before the popup closes, and BEFORE_WAIT follows it.
				popupObject = PopupObj[0].GetComponent<PopupWindow>();
				popupObject.Initialize(
											"「" + jewelShopData.context2 + "」を購入しますか",
											1,
											2,
											2,
											new popupExec(jewelShopConfirm),
											"ic_jewel_64"
				);
				jewelShopObject.ButtonDisable(true);
				state2 = State2.JEWEL_SHOP_BUY_BEFORE_WAIT;
			}
			break;
			
		case State2.JEWEL_SHOP_BUY_BEFORE_WAIT:
			if (!popupObject.IsActiveAndEnabled()) {
				state2 = nextState2;
			}
			break;
			
		// Starts the store purchase for the row's product_id and polls PurchaseManager2 every
		// frame until it stops running.
		case State2.JEWEL_SHOP_SITE:
			PurchaseManager2.Instance.ClearConnect();
			PurchaseManager2.Instance.Buy(jewelShopData.product_id);
			PurchaseManager2.Instance.Update();
			state2 = State2.JEWEL_SHOP_SITE_WAIT;
			
			break;
			
		// When the purchase stops, success or not, the entry is reloaded so jewel counts update;
		// an error while it is still running leads to the title scene.
		case State2.JEWEL_SHOP_SITE_WAIT:
			PurchaseManager2.Instance.Update();
			if (!PurchaseManager2.Instance.IsRunning()) {
				// 失敗時も、jewelの更新を行うようにしておく
				state2 = State2.JEWEL_SHOP_IN_WAIT_BEFORE;
				usrEntry = UserParameter.Instance.GetEntry();
			}
			else {
				if (PM.PurchaseManager2.Instance.IsError()) {
					SetStartTitle();
				}
			}
			
			break;
		}
	}

	/// <summary>
	/// Opens only from NONE or while a menu is open, and only if config is not already open.
	/// </summary>
	public void configButton() {
		if (state == State.NONE
		 || state3 == State3.UNIT_MENU_WAIT
		 || state3 == State3.MENU_WAIT
		) {
			if (!is_open_config) {
				SoundManager.Instance.playSE(SoundDefine.SE_OK);
				state2 = State2.CONFIG_IN;
				is_open_config = true;
				MapScrollLock();
			}
		}
	}

	/// <summary>
	/// Same gate as configButton, but it does not test is_open_config first.
	/// </summary>
	public void jewelShopButton() {
		if (state == State.NONE
		 || state3 == State3.UNIT_MENU_WAIT
		 || state3 == State3.MENU_WAIT
		) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);
			state2 = State2.JEWEL_SHOP_IN;
			is_open_config = true;
			MapScrollLock();
		}
	}
	
	/// <summary>
	/// Maps the 1-based shop id into skus_android: id 3 uses index 2. An id above the table length
	/// is only logged, and the purchase is made only when the manager is initialised and allows
	/// purchases.
	/// </summary>
	private void ExecuteGoogleStore() {
		Debug.Log("PlayStore_ok");
		if (jewelShopData.social_money_shop_id > purchasedata_class.skus_android.Length) {
			Debug.Log("PurchaseManager:error");
		}
		else {
			Debug.Log("playstore:"+purchasedata_class.skus_android[jewelShopData.social_money_shop_id-1]);
			if (PM.PurchaseManager2.Instance.IsInitialized()) {
				if (PM.PurchaseManager2.Instance.IsEnablePurchase()) {
					Debug.Log("PurchaseManager:ok");
					PM.PurchaseManager2.Instance.Buy(purchasedata_class.skus_android[jewelShopData.social_money_shop_id-1]);
				}
				else {
					Debug.Log("PurchaseManager:no");
				}
			}
		}
	}

	/// <summary>
	/// Sends tutorial_id, the flag list and any tutorial jewels. Any error leads to the title scene
	/// with the jewel amount zeroed; success stores the entry and moves to nextState.
	/// </summary>
	private void UpdateTutorialData() {
		ServerControl.Instance.SetErrorCallBack(
			delegate(DataBase.DB_Result res) {
				if (res == null ) {
					Debug.Log(this.ToString() + " : rc-1");
					SetStartTitle();
				}
				else {
					switch (res.rc) {
					case 1:	// パラメータが不正です
					case 2:	// サーバーメンテナンス中です
					case 3:	// 該当のデータが存在しません
					case 4:	// データが排他制御されています
					case 5:	// プレイヤーにアイテム個数が足りません
					case 6:	// 認証が切れています
					case 7:	// リソースの取得に失敗しました
					case 8:	// 装備できません
					case 9:	// 内部サーバーエラー
					case 10://所持オブジェクトエラー
						break;
					}
					Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
					if (res.rc == 6) {
						SetStartTitle();
					}
					else {
						SetStartTitle();
					}
				}
				tutorial_add_jewel_connect = 0;
				ServerControl.Instance.SetErrorCallBack(null);
			}
		);

		ServerControl.Instance.SetTutorialData(
			usrEntry.tutorial_id,
			usrEntry.tutorial_flag_list,
			0,
			0,
			tutorial_add_jewel_connect,
			null,
			delegate(string jsonStr) {
				Debug.Log("jsonStrSetPlayerAndEntry" + jsonStr);
				update_param_res = Json.Deserialize<DataBase.UpdateParamRes>(jsonStr);
				if (usrEntry.tutorial_id == Define.TUTORIAL_END) {		//< 0はroot		//< ここからの投入に変更）宝石増やす
					// The jewels are added on top of the stored entry's game_jewel, and then the
					// header is redrawn.
					usrEntry.game_jewel = UserParameter.Instance.GetEntry().game_jewel + tutorial_add_jewel_connect;
					rewriteInformation();
				}
				UserParameter.Instance.SetEntry(usrEntry);
				
				//< 9のチュートリアルは処理わかれてたので9おわったときのねくすと
				if (usrEntry.tutorial_id == 9) {		//< 0はroot
					// At step 9 a finger pointing at the gacha is created once and the map is
					// locked.
					if (fingerObj == null) {
						fingerObj = FingerObj.makeFigureObj(rootObj.transform);
						fingerObj.setPosition(FingerObj.Position.MAIN_GACHA);
						fingerObj.setActive(true);
					}
					MapScrollLock();
				}
					
				// Reaching TUTORIAL_END shows the header, scroll buttons and main menu, plus the
				// roulette button if SPIN is held.
				if (usrEntry.tutorial_id == Define.TUTORIAL_END) {		//< 0はroot
					hp_mod.gameObject.SetActive(true);
					HeadderObj[1].SetActive(true);

					DataBase.UsrOption option = UserParameter.Instance.GetOption();
					scroll_menu[0].scrollMenuRedisp(option.scroll_button);
					scroll_menu[1].scrollMenuRedisp(option.scroll_button);
					UnitMenuObj[2].SetActive(true);
					UnitMenuObj[2].GetComponent<Image>().enabled = true;
					DataBase.UsrItem temoPuni = UserParameter.Instance.GetItemId(Define.ITEM.SPIN);
					if (temoPuni != null
					 && temoPuni.item_num != 0) {
						HeadderObj[3].SetActive(true);
					}
				}
				tutorial_add_jewel_connect = 0;
				state   = nextState;
				ServerControl.Instance.SetErrorCallBack(null);
			}
		);
	}
	
	/// <summary>
	/// Sends the tutorial flag list with no resource change, then releases any finger guide and
	/// moves to nextState.
	/// </summary>
	private void UpdateTutorialData2() {
		ServerControl.Instance.SetErrorCallBack(
			delegate(DataBase.DB_Result res) {
				if (res == null ) {
					Debug.Log(this.ToString() + " : rc-1");
					SetStartTitle();
				}
				else {
					switch (res.rc) {
					case 1:	// パラメータが不正です
					case 2:	// サーバーメンテナンス中です
					case 3:	// 該当のデータが存在しません
					case 4:	// データが排他制御されています
					case 5:	// プレイヤーにアイテム個数が足りません
					case 6:	// 認証が切れています
					case 7:	// リソースの取得に失敗しました
					case 8:	// 装備できません
					case 9:	// 内部サーバーエラー
					case 10://所持オブジェクトエラー
						break;
					}
					Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
					if (res.rc == 6) {
						SetStartTitle();
					}
					else {
						SetStartTitle();
					}
				}

				ServerControl.Instance.SetErrorCallBack(null);
			}
		);

		ServerControl.Instance.SetTutorialData(
			usrEntry.tutorial_id,
			usrEntry.tutorial_flag_list,
			0,
			0,
			0,		//< チュートリアルリスト確認ではリソースを変化させない(変化する場合増やしていこう
			null,
			delegate(string jsonStr) {
				Debug.Log("jsonStrSetPlayerAndEntry" + jsonStr);
				update_param_res = Json.Deserialize<DataBase.UpdateParamRes>(jsonStr);
				UserParameter.Instance.SetEntry(usrEntry);
			
				//< つになってるフィンガーがきっちり消えるように
				if (fingerObj != null) {
					fingerObj.Release();
					fingerObj = null;
				}
			
				state   = nextState;
				ServerControl.Instance.SetErrorCallBack(null);
			}
		);
	}

	/// <summary>
	/// Requests a fixed item grant; a nonempty item_list in the reply replaces local items, and
	/// state moves to ADMOVIE_END.
	/// </summary>
	private void GetViewAdMovieReward() {
		ServerControl.Instance.SetErrorCallBack(
			delegate(DataBase.DB_Result res) {
				if (res == null ) {
					Debug.Log(this.ToString() + " : rc-1");
					SetStartTitle();
				}
				else {
					switch (res.rc) {
					case 1:	// パラメータが不正です
					case 2:	// サーバーメンテナンス中です
					case 3:	// 該当のデータが存在しません
					case 4:	// データが排他制御されています
					case 5:	// プレイヤーにアイテム個数が足りません
					case 6:	// 認証が切れています
					case 7:	// リソースの取得に失敗しました
					case 8:	// 装備できません
					case 9:	// 内部サーバーエラー
					case 10://所持オブジェクトエラー
						break;
					}
					Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
					if (res.rc == 6) {
						SetStartTitle();
					}
					else {
						SetStartTitle();
					}
				}
				ServerControl.Instance.SetErrorCallBack(null);
			}
		);
		
		Dictionary<string, string> vars = new Dictionary<string, string>();
		vars.Clear();
		vars.Add("it_tp1", "1");
		vars.Add("it_id1", "2");
		vars.Add("it_nm1", "1");
		vars.Add("it_lv1", "0");
		vars.Add("it_ex1", "0");
		ServerControl.Instance.GetItem(
			0,
			0,
			1,
			vars,
			null,
			delegate(string jsonStr) {
				Debug.Log("jsonStrGetItem" + jsonStr);

				DataBase.BuyOrGetItem_Res buyItemReturn = Json.Deserialize<DataBase.BuyOrGetItem_Res>(jsonStr);
				if (buyItemReturn.item_list != null
				 && buyItemReturn.item_list.GetLength(0) != 0) {
					UserParameter.Instance.SetItem(buyItemReturn.item_list);
				}

				state = State.ADMOVIE_END;
				ServerControl.Instance.SetErrorCallBack(null);
			}
		);
	}
	
	public bool IsConnectEnd()
	{
		return is_connect_end;
	}
	
	/// <summary>
	/// Sends pending materials and player changes. Mode 0 (home) skips the request when nothing is
	/// pending; mode 1 only sets is_connect_end; mode 2 (battle) sets both is_connect_end and
	/// NEXT_SCENE. Modes other than 0 add next_build: 120 pending with next_build 30 sends 150.
	/// </summary>
	public void SetNextSceneAddMaterial(int Mode, double next_build=0)
	{
	    ServerControl.Instance.SetErrorCallBack(
	    	delegate(DataBase.DB_Result res) {
				if (res == null ) {
					Debug.Log(this.ToString() + " : rc-1");
					SetStartTitle();
				}
				else {
					switch (res.rc) {
					case 1:	// パラメータが不正です
					case 2:	// サーバーメンテナンス中です
					case 3:	// 該当のデータが存在しません
					case 4:	// データが排他制御されています
					case 5:	// プレイヤーにアイテム個数が足りません
					case 6:	// 認証が切れています
					case 7:	// リソースの取得に失敗しました
					case 8:	// 装備できません
					case 9:	// 内部サーバーエラー
					case 10://所持オブジェクトエラー
						break;
					}
					Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
					if (res.rc == 6) {
						SetStartTitle();
					}
					else {
						SetStartTitle();
					}
				}
				ServerControl.Instance.SetErrorCallBack(null);
	    	}
	    );
	    
		Dictionary<string, string> sendQueue = UserParameter.Instance.MakeServerUpDataForPlayer();

	    is_connect_end = false;
		double gameMat;
		// With zero pending materials and an empty send queue, mode 0 goes straight to NEXT_SCENE
		// without a request.
		if (Mode == 0) {		//< 建築前の開始ボタン押下時
			gameMat = UserParameter.Instance.addMaterial;
			if (UserParameter.Instance.addMaterial == 0
			 && sendQueue.Count == 0
			) {
				//< 加算するものが無いので、キックしない
				state = State.NEXT_SCENE;
				is_connect_end = true;
				return ;
			}
		}
		else {
			gameMat = UserParameter.Instance.addMaterial + next_build;
		} 

	    ServerControl.Instance.SetPlayerAndEntry(
	    	sendQueue,
			gameMat,
			0,
			0,
			UserParameter.Instance.GetEntry().island_id,
			UserParameter.Instance.GetEntry().island_id_max,
			UserParameter.Instance.GetEntry().tower_num,
			null,
			delegate(string jsonStr) {
		    	Debug.Log("jsonStrSetPlayerAndEntry" + jsonStr);
		    	update_param_res = Json.Deserialize<DataBase.UpdateParamRes>(jsonStr);
		    	DataBase.UsrEntry usr = UserParameter.Instance.GetEntry();
		    	// The server's game_material is used when returned; otherwise the sent amount is
		    	// added locally.
		    	if (update_param_res.usr_entry != null 
		    	 && update_param_res.usr_entry[0] != null
		    	) {
		    		usr.game_material = update_param_res.usr_entry[0].game_material;
		    	}
		    	else {
			    	usr.game_material += gameMat;
		        }
		    	// Pending materials are zeroed before being copied to SuspendParam, so the saved
		    	// addMaterial is 0 after a successful send.
		    	UserParameter.Instance.addMaterial = 0;
		    	UserParameter.Instance.SetEntry(usr);
		    	
		    	//< 資材追加時を終了させる(セーブできるようじゃないとだめだと思います
		    	//< こっちはゲームデータじゃないので、エンティティパラメータの保存でいいかと思ったりします)←(遅い
		    	SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
				sp.addMaterial = UserParameter.Instance.addMaterial;
				if (is_roulette_ticket) {
					sp.build_tower_connect_status = 1;
				}
				else {
					sp.build_tower_connect_status = 0;
				}
		    	UserParameter.Instance.SetSuspendParameter(sp);
		    	
		    	UserParameter.Instance.ClearServerUpDataForPlayer();
				UserParameter.Instance.ClearServerUpDataForEntry();
				if (Mode == 0) {
		        	state = State.NEXT_SCENE;
				}
				else if (Mode == 1) {
					is_connect_end = true;
				}
				else if (Mode == 2)	{
					is_connect_end = true;
					state = State.NEXT_SCENE;
				}

				ServerControl.Instance.SetErrorCallBack(null);
			}
		);
	}

	//< ドリンク使用用のコネクト追加
	public void UpdateUseDrinkConnect()
	{
		// Sends one useItem request for use_drink_player; success updates items, notifies
		// TemotteManager and stores the player, and both outcomes clear both drink flags.
		if (!is_drink_connect) {
			is_drink_connect = true;

		    ServerControl.Instance.SetErrorCallBack(
		    	delegate(DataBase.DB_Result res) {
					if (res == null ) {
						Debug.Log(this.ToString() + " : rc-1");
						SetStartTitle();
					}
					else {
						switch (res.rc) {
						case 1:	// パラメータが不正です
						case 2:	// サーバーメンテナンス中です
						case 3:	// 該当のデータが存在しません
						case 4:	// データが排他制御されています
						case 5:	// プレイヤーにアイテム個数が足りません
						case 6:	// 認証が切れています
						case 7:	// リソースの取得に失敗しました
						case 8:	// 装備できません
						case 9:	// 内部サーバーエラー
						case 10://所持オブジェクトエラー
							break;
						}
						Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
						if (res.rc == 6) {
							SetStartTitle();
						}
						else {
							SetStartTitle();
						}
					}
					is_drink_connect = false;
					is_use_drink_connect = false;
					ServerControl.Instance.SetErrorCallBack(null);
		    	}
		    );
		    
			ServerControl.Instance.useItem(
				1,
				use_drink_player.player_id,
				1,
				null,
				delegate(string jsonStr) {
					Debug.Log("jsonStrGetItem" + jsonStr);
					purchase_item_res = Json.Deserialize<DataBase.DB_Result>(jsonStr);
					Debug.Log("buy success!!");
					DataBase.BuyOrGetItem_Res buyItemReturn = Json.Deserialize<DataBase.BuyOrGetItem_Res>(jsonStr);
					if (buyItemReturn.item_list != null
					 && buyItemReturn.item_list.GetLength(0) != 0) {
						UserParameter.Instance.SetItem(buyItemReturn.item_list);
					}

					TemotteManager.UseDrinkConnectEnd(use_drink_player.character_id);

					UserParameter.Instance.SetPlayer(use_drink_player);

					is_drink_connect = false;
					is_use_drink_connect = false;
					ServerControl.Instance.SetErrorCallBack(null);
				}
			);
		}
	}
	
	/// <summary>
	/// Only a reply that is not an error moves state to GET_MATERIAL_CHECK; a failed request leads
	/// to the title scene through the error callback.
	/// </summary>
	private void GetServerTimeFromBP() {
		ServerControl.Instance.SetErrorCallBack(
			delegate(DataBase.DB_Result res) {
				if (res == null ) {
					Debug.Log(this.ToString() + " : rc-1");
					SetStartTitle();
				}
				else {
					switch (res.rc) {
					case 1:	// パラメータが不正です
					case 2:	// サーバーメンテナンス中です
					case 3:	// 該当のデータが存在しません
					case 4:	// データが排他制御されています
					case 5:	// プレイヤーにアイテム個数が足りません
					case 6:	// 認証が切れています
					case 7:	// リソースの取得に失敗しました
					case 8:	// 装備できません
					case 9:	// 内部サーバーエラー
					case 10://所持オブジェクトエラー
						break;
					}
					Debug.Log(this.ToString() + " : rc" + res.rc + " " + res.err);
					if (res.rc == 6) {
						SetStartTitle();
					}
					else {
						SetStartTitle();
					}
				}
				ServerControl.Instance.SetErrorCallBack(null);
			}
		);

		ServerControl.Instance.updateBP(
			null,
			delegate(string jsonStr) {
				Debug.Log("jsonStrGetItem" + jsonStr);
				DataBase.DB_Result xRes = Json.Deserialize<DataBase.DB_Result>(jsonStr);
				if (!xRes.IsError) {
					Debug.Log("BP success!!");
					state = State.GET_MATERIAL_CHECK;
				}
				ServerControl.Instance.SetErrorCallBack(null);
			}
		);
	}
	
	/// <summary>
	/// Schedules the title scene; onUpdate's NEXT_SCENE branch does the fade and the switch.
	/// </summary>
	private void SetStartTitle() {
		is_next_scene = true;
		next_scene_name = "title";
		state = SceneMain.State.NEXT_SCENE;
	}

	/// <summary>
	/// Returns true to stop the frame: after sending to the title scene on any error result, or
	/// while the unit menu's request is still running.
	/// </summary>
	private bool ErrorCheckUnit()
	{
		if (sceneUnitObj != null) {
			DataBase.DB_Result xRes = sceneUnitObj.GetErrResult();
	        if (xRes != null) {
				switch (xRes.rc) {
				case 1:	// パラメータが不正です
				case 2:	// サーバーメンテナンス中です
				case 3:	// 該当のデータが存在しません
				case 4:	// データが排他制御されています
				case 5:	// プレイヤーにアイテム個数が足りません
				case 6:	// 認証が切れています
				case 7:	// リソースの取得に失敗しました
				case 8:	// 装備できません
				case 9:	// 内部サーバーエラー
					break;
				}
				Debug.Log(this.ToString() + " : rc" + xRes.rc + " " + xRes.err);
				if (xRes.rc == 6) {
					SetStartTitle();
				}
				else {
					SetStartTitle();
				}
				return true;
	        }
	        else {
		        if (sceneUnitObj.IsConnect()) {
		        	return true;
		        }
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Same pattern for the roulette window.
	/// </summary>
	private bool ErrorCheckRoulette() {
		if (rouletteWin != null) {
			DataBase.DB_Result xRes = rouletteWin.GetErrResult();
	        if (xRes != null) {
				switch (xRes.rc) {
				case 1:	// パラメータが不正です
				case 2:	// サーバーメンテナンス中です
				case 3:	// 該当のデータが存在しません
				case 4:	// データが排他制御されています
				case 5:	// プレイヤーにアイテム個数が足りません
				case 6:	// 認証が切れています
				case 7:	// リソースの取得に失敗しました
				case 8:	// 装備できません
				case 9:	// 内部サーバーエラー
					break;
				}
				Debug.Log(this.ToString() + " : rc" + xRes.rc + " " + xRes.err);
				if (xRes.rc == 6) {
					SetStartTitle();
				}
				else {
					SetStartTitle();
				}
				return true;
			}
	        else {
		        if (rouletteWin.IsConnect()) {
		        	return true;
		        }
			}
		}
		return false;
	}
	
	/// <summary>
	/// Same pattern for one crane; onUpdate checks the normal crane and then the rare one.
	/// </summary>
	private bool ErrorCheckGacha(CraneObject c_obj)
	{
		if (c_obj != null) {
			DataBase.DB_Result xRes = c_obj.GetErrResult();
	        if (xRes != null) {
				switch (xRes.rc) {
				case 1:	// パラメータが不正です
				case 2:	// サーバーメンテナンス中です
				case 3:	// 該当のデータが存在しません
				case 4:	// データが排他制御されています
				case 5:	// プレイヤーにアイテム個数が足りません
				case 6:	// 認証が切れています
				case 7:	// リソースの取得に失敗しました
				case 8:	// 装備できません
				case 9:	// 内部サーバーエラー
					break;
				}
				Debug.Log(this.ToString() + " : rc" + xRes.rc + " " + xRes.err);
				if (xRes.rc == 6) {
					SetStartTitle();
				}
				else {
					SetStartTitle();
				}
				return true;
			}
	        else {
		        if (c_obj.IsConnect()) {
		        	return true;
		        }
			}
		}
		return false;
	}

	/// <summary>
	/// Same pattern for the config window, if one exists.
	/// </summary>
	private bool ErrorCheckConfig()
	{
		if (configObject != null) {
			DataBase.DB_Result xRes = configObject.GetErrResult();
	        if (xRes != null) {
				switch (xRes.rc) {
				case 1:	// パラメータが不正です
				case 2:	// サーバーメンテナンス中です
				case 3:	// 該当のデータが存在しません
				case 4:	// データが排他制御されています
				case 5:	// プレイヤーにアイテム個数が足りません
				case 6:	// 認証が切れています
				case 7:	// リソースの取得に失敗しました
				case 8:	// 装備できません
				case 9:	// 内部サーバーエラー
					break;
				}
				Debug.Log(this.ToString() + " : rc" + xRes.rc + " " + xRes.err);
				if (xRes.rc == 6) {
					SetStartTitle();
				}
				else {
					SetStartTitle();
				}
				return true;
			}
	        else {
		        if (configObject.IsConnect()) {
		        	return true;
		        }
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Same pattern for the battle window.
	/// </summary>
	private bool ErrorCheckBattle()
	{
		if (bpWin != null) {
			DataBase.DB_Result xRes = bpWin.GetErrResult();
	        if (xRes != null) {
				switch (xRes.rc) {
				case 1:	// パラメータが不正です
				case 2:	// サーバーメンテナンス中です
				case 3:	// 該当のデータが存在しません
				case 4:	// データが排他制御されています
				case 5:	// プレイヤーにアイテム個数が足りません
				case 6:	// 認証が切れています
				case 7:	// リソースの取得に失敗しました
				case 8:	// 装備できません
				case 9:	// 内部サーバーエラー
					break;
				}
				Debug.Log(this.ToString() + " : rc" + xRes.rc + " " + xRes.err);
				if (xRes.rc == 6) {
					SetStartTitle();
				}
				else {
					SetStartTitle();
				}
				return true;
			}
	        else {
		        if (bpWin.IsConnect()) {
		        	return true;
		        }
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Same pattern for the current tutorial window.
	/// </summary>
	private bool ErrorCheckTutorial()
	{
		if (TutorialWinObject != null) {
			DataBase.DB_Result xRes = TutorialWinObject.GetErrResult();
	        if (xRes != null) {
				switch (xRes.rc) {
				case 1:	// パラメータが不正です
				case 2:	// サーバーメンテナンス中です
				case 3:	// 該当のデータが存在しません
				case 4:	// データが排他制御されています
				case 5:	// プレイヤーにアイテム個数が足りません
				case 6:	// 認証が切れています
				case 7:	// リソースの取得に失敗しました
				case 8:	// 装備できません
				case 9:	// 内部サーバーエラー
					break;
				}
				Debug.Log(this.ToString() + " : rc" + xRes.rc + " " + xRes.err);
				if (xRes.rc == 6) {
					SetStartTitle();
				}
				else {
					SetStartTitle();
				}
				return true;
			}
	        else {
		        if (TutorialWinObject.IsConnect()) {
		        	return true;
		        }
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Same pattern for TowerManager.
	/// </summary>
	private bool ErrorCheckTowerManager() {
		if (TowerManager.Instance != null) {
			DataBase.DB_Result xRes = TowerManager.Instance.GetErrResult();
	        if (xRes != null) {
				switch (xRes.rc) {
				case 1:	// パラメータが不正です
				case 2:	// サーバーメンテナンス中です
				case 3:	// 該当のデータが存在しません
				case 4:	// データが排他制御されています
				case 5:	// プレイヤーにアイテム個数が足りません
				case 6:	// 認証が切れています
				case 7:	// リソースの取得に失敗しました
				case 8:	// 装備できません
				case 9:	// 内部サーバーエラー
					break;
				}
				Debug.Log(this.ToString() + " : rc" + xRes.rc + " " + xRes.err);
				if (xRes.rc == 6) {
					SetStartTitle();
				}
				else {
					SetStartTitle();
				}
				return true;
			}
	        else {
		        if (TowerManager.Instance.IsConnect()) {
		        	return true;
		        }
			}
		}
		return false;
	}
	
	/// <summary>
	/// Crane basket sequence, one step per call: centre the map, lower the basket, drop materials
	/// at the set rate, raise the basket, then restore the game and menus.
	/// </summary>
	public bool UpdateCraneOut() {
		bool ret = false;
		GameObject material_obj = null;
		int material_num;
		
		switch (cout_state) {
		case CraneOutState.NONE:
			break;
			
		case CraneOutState.MOVE_CENTER:
			RectTransform rt = scroll_bg_obj.GetComponent<RectTransform>();
			Vector2 pos = rt.anchoredPosition;
			// Step is a tenth of the offset with a minimum of 1: from x -500 the map moves to
			// -450, then -405, and snaps to 0 and START once it crosses zero.
			float slide = Mathf.Abs(pos.x) / CRANE_BASKET_OUT_SECOND;		//< (slideが増えると速くなる
			if (slide <= 1) {
				slide = 1;
			}
			if (pos.x < 0) {
				pos.x += slide;
				if (pos.x > 0) {
					pos.x = 0;
					cout_state = CraneOutState.START;
				}
			}
			else {
				pos.x -= slide;
				if (pos.x < 0) {
					pos.x = 0;
					cout_state = CraneOutState.START;
				}
			}
			rt.anchoredPosition = pos;
			break;
			
		// Random.Range with ints excludes the maximum, so the first wait is 0 or 1 frames.
		case CraneOutState.START:
			crane_basket_out_wait = UnityEngine.Random.Range(0, 2);

			MakeCraneBasket();
			CraneBasketPlay(CraneAnimationType.START);
			
			cout_state = CraneOutState.IN;
			break;
			
		// After the opening animation ends, materials restart, the spawn rate is fixed and a first
		// dust effect plays 200 units below the basket.
		case CraneOutState.IN:
			if (IsCraneBasketAnimationEnd(CraneAnimationType.OPEND)) {
				MaterialManager.ExeStart();

				// With 150 materials this gives 0.5 per frame.
				crane_basket_out_num_frame = crane_basket_out_max / 300;
				crane_basket_out_num_frame_calc = 0;
				
				EffectObject effObj = EffectManager.GetInstance().MakeEffect(1, EffectManager.EffectType.DUST, 3, new Color(1.0f, 1.0f, 1.0f), true);
				RectTransform rt_eff = effObj.GetComponent<RectTransform>();
				rt_eff.localScale = new Vector3(2.5f, 2.5f, 2.5f);
				rt_eff.position = crane_basket_obj.GetComponent<RectTransform>().position;
				rt_eff.anchoredPosition = rt_eff.anchoredPosition + new Vector2(0f, -200f);
				effObj.Play(0);
				crane_effect_wait     = 10;
				
				cout_state = CraneOutState.MATERIAL_OUT;
			}
			break;
			
		case CraneOutState.MATERIAL_OUT:
			if (crane_basket_out_wait <= 0) {
				Vector2 posB, appearB;
				
				// While dropping, a dust effect plays every 11 frames.
				if (crane_effect_wait <= 0) {
					EffectObject effObj = EffectManager.GetInstance().MakeEffect(1, EffectManager.EffectType.DUST, 3, new Color(1.0f, 1.0f, 1.0f), true);
					RectTransform rt_eff = effObj.GetComponent<RectTransform>();
					rt_eff.localScale = new Vector3(2.5f, 2.5f, 2.5f);
					rt_eff.position = crane_basket_obj.GetComponent<RectTransform>().position;
					rt_eff.anchoredPosition = rt_eff.anchoredPosition + new Vector2(0f, -200f);
					effObj.Play(0);
					crane_effect_wait     = 10;
				}
				else {
					crane_effect_wait--;
				}
				
				crane_basket_out_num_frame_calc += crane_basket_out_num_frame;
				
				// Spawns the integer part of the accumulator this frame, with a random type 1 to
				// 5, and stops at once when the count runs out.
				for (int i = 0; i < (int)crane_basket_out_num_frame_calc; i++) {
					material_num = UnityEngine.Random.Range(1, 6);
					material_obj = MaterialManager.MakeMaterialObject(material_num, 30, true);
	
					rt = scroll_bg_obj.GetComponent<RectTransform>();
					// Materials fall from y 850 above the visible centre (-scroll x) to a random
					// point within ±250 on x and 155 to 535 on y.
					posB     = new Vector2(-rt.anchoredPosition.x, 850f);
					appearB.x = posB.x + UnityEngine.Random.Range(-250f, 250f);
					appearB.y = UnityEngine.Random.Range(155f, 535f);
					
					material_obj.GetComponent<MaterialObject>().Appear(posB, appearB);
	
					crane_basket_out_max--;
					crane_basket_out_num_frame_calc -= 1;
					crane_basket_out_wait = UnityEngine.Random.Range(0, 2);		//< この式だと、0が鬼出るので間隔になりすぎる
					
					if (crane_basket_out_max <= 0) {
						cout_state = CraneOutState.MATERIAL_OUT_END;
						break;
					}
				}
			}
			else {
				crane_basket_out_wait--;
			}
			break;
			
		// Plays the closing animation; OUT waits until it ends, then sets the wait animation.
		case CraneOutState.MATERIAL_OUT_END:
			CraneBasketPlay(CraneAnimationType.END);
			cout_state = CraneOutState.OUT;
			break;

		case CraneOutState.OUT:
			if (IsCraneBasketAnimationEnd(CraneAnimationType.END)) {
				CraneBasketPlay(CraneAnimationType.WAIT);
				cout_state = CraneOutState.END;
			}
			break;
			
		// Restarts the game, destroys the basket, slides the menu back and turns input back on.
		case CraneOutState.END:
			MainGameReStart();
			Destroy(crane_basket_obj);
			crane_basket_obj = null;
			crane_basket_animator = null;

			if (instance != null) {
				instance.eraseMainMenu(false);
			}
			Module.EventSystemActive(true);
			
			cout_state = CraneOutState.NONE;
			break;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Creates the basket from the Resources prefab under effect_add_canvases[3], the
	/// BETWEEN_CANVAS entry.
	/// </summary>
	public void MakeCraneBasket() {
		GameObject pre = Resources.Load("Prefab/CraneBasket") as GameObject;
		crane_basket_obj = GameObject.Instantiate(pre) as GameObject;
		crane_basket_animator = crane_basket_obj.GetComponent<Animator>();
		RectTransform rt = crane_basket_obj.GetComponent<RectTransform>();
		rt.SetParent(effect_add_canvases[3].transform, false);
		CraneBasketPlay(CraneAnimationType.WAIT);
	}
	
	/// <summary>
	/// NONE maps to an empty name, which makes the play and end checks do nothing.
	/// </summary>
	protected string GetCraneBasketAnimationName(CraneAnimationType type) {
		string ani = string.Empty;
		switch (type) {
		case CraneAnimationType.NONE:
			return ani;

		case CraneAnimationType.WAIT:
			ani = "basket_wait";
			break;
			
		case CraneAnimationType.START:
			ani = "basket_start";
			break;
			
		case CraneAnimationType.OPEND:
			ani = "basket_opend";
			break;
			
		case CraneAnimationType.END:
			ani = "basket_end";
			break;
		}
		
		return ani;
	}

	protected void CraneBasketPlay(CraneAnimationType type) {
		string ani = string.Empty;
		
		ani = GetCraneBasketAnimationName(type);
		if (ani == string.Empty) {
			return ;
		}
		crane_basket_animator.Play(ani);
	}
	
	/// <summary>
	/// True only when layer 0 is in "Base Layer.&lt;name&gt;" and normalizedTime has reached 1, so
	/// the animator states must keep these names in Base Layer.
	/// </summary>
	protected bool IsCraneBasketAnimationEnd(CraneAnimationType type) {
		string ani = string.Empty;
		AnimatorStateInfo cur_state	= crane_basket_animator.GetCurrentAnimatorStateInfo(0);

		ani = GetCraneBasketAnimationName(type);
		if (ani == string.Empty) {
			return false;
		}
		int key = Animator.StringToHash("Base Layer" + "." + ani);

		if (cur_state.fullPathHash == key 
		 && cur_state.normalizedTime >= 1.0f
		) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Only shopId is kept; the confirm popup is opened by the next ConfigAndJewelShopExe frame.
	/// </summary>
	private void buyMoneyButton(int shopId, int itemId, int sellNum, int sellAmount) {
		Debug.Log("buy item2");
		state2 = State2.JEWEL_SHOP_BUY_BEFORE;
		BuyShopId = shopId;
	}

	/// <summary>
	/// Status 0 (cancel) goes back to the shop; any other status starts the purchase.
	/// </summary>
	private void jewelShopConfirm(int ExecStatus) {
		if (ExecStatus == 0) {
			nextState2 = State2.JEWEL_SHOP_IN_WAIT_BEFORE;
		}
		else {
			nextState2 = State2.JEWEL_SHOP_SITE;
		}
	}

	/// <summary>
	/// Refused while the shop is busy, a crane is in use, a tower is building, the roulette or ad
	/// flow runs, a config window exists but is inactive, or a scene change is under way.
	/// </summary>
	private void battleButton() {
		if (shopGameObject != null && shopGameObject[0] != null) {
			ShopWin shop = shopGameObject[0].GetComponent<ShopWin>();
			if (shop != null
			 && shop.IsActiveAndEnabled()
			 && shop.GetState() != ShopWin.State.NONE
			) {
				return ;
			}
		}

		if (crane_normal_obj.IsControl()) {
			return ;
		}
		if (crane_rare_obj.IsControl()) {
			return ;
		}
		if (TowerManager.Instance.GetState() != TowerManager.State.NONE) {
			return ;
		}
		if (state >= State.ROULETTE_START && state <= State.ROULETTE_END) {
			return ;
		}
		if (state >= State.ADMOVIE_START && state <= State.ADMOVIE_END) {
			return ;
		}
		if (configObject != null && !configObject.IsActiveAndEnabled()) {
			return ;
		}
		if (state == State.COMM_WAIT) {
			return ;
		}
		if (state == State.NEXT_SCENE) {
			return ;
		}
		if (state == State.NEXT_SCENE_WAIT) {
			return ;
		}

		// Marks the battle map return to "main", saves materials, and waits in COMM_WAIT for the
		// mode-2 send, which sets NEXT_SCENE to "map".
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		is_next_scene = true;
		next_scene_name = "map";
		SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
		sp.BattleMapFlag = true;
		sp.BattleMapBack = "main";
		SetSuspendMaterials(sp);
		UserParameter.Instance.SetSuspendParameter(sp);
		state = State.COMM_WAIT;
		SetNextSceneAddMaterial(2);
	}

	/// <summary>
	/// true starts MENU_ERASE and disables the header panels; false starts MENU_APEAR and enables
	/// them again.
	/// </summary>
	private void eraseMainMenu(bool eraseFlag) {
		if (eraseFlag) {
			state3 = State3.MENU_ERASE;
			HeadderObj[0].GetComponent<ConfigButton>().DisablePanel(true);
			hp_mod.DisablePanel(true);
		}
		else {
			state3 = State3.MENU_APEAR;
			HeadderObj[0].GetComponent<ConfigButton>().DisablePanel(false);
			hp_mod.DisablePanel(false);
		}
	}

	/// <summary>
	/// Sets the digit display to 5 digits at size 40 in colour 4, then draws the current value.
	/// </summary>
	public void InitBoostImage() {
		FontManager fm = boost_img.GetComponent<FontManager>();
		fm.Initialize(5, 40);
		fm.SetFontColor(4);
		UpdateBoostImage();
	}

	/// <summary>
	/// Boost time left is one day minus the time since boost_start_date_: a boost started 20 hours
	/// ago leaves 4 hours.
	/// </summary>
	public static TimeSpan CalcBoostTime() {
		DataBase.UsrEntry entry = UserParameter.Instance.GetEntry();
		TimeSpan remain;
		TimeSpan one_day = TimeSpan.FromDays(1d);
		remain = one_day.Subtract(SE.NetClient.ServerControl.Instance.ServerTime.Subtract(entry.boost_start_date_));
		return remain;
	}

	public void UpdateBoostImage() {
		if (boost_img == null) {
			return ;
		}

		FontManager fm;
		TimeSpan remain = CalcBoostTime();
		fm = boost_img.GetComponent<FontManager>();
		// TimeSpan components share the sign of the span, so any negative remainder hides the
		// image; otherwise hours and minutes are shown as HH:MM.
		if (remain.Days >= 0
		 && remain.Hours >= 0
		 && remain.Minutes >= 0
		 && remain.Seconds >= 0
		) {
			if (!boost_img.gameObject.activeSelf) {
				boost_img.gameObject.SetActive(true);
			}
			fm.SetFigureString(string.Format("{0:00}:{1:00}", remain.Hours, remain.Minutes));
		}
		else {
			if (boost_img.gameObject.activeSelf) {
				boost_img.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Turns the Image component back on and redraws the time.
	/// </summary>
	public void ShowBoostImage() {
		boost_img.enabled = true;
		UpdateBoostImage();
	}

	public void HideBoostImage() {
		boost_img.enabled = false;
	}

	/// <summary>
	/// no 0 is the normal crane and 1 the rare one; other values or a crane without an Animator are
	/// ignored.
	/// </summary>
	public void ChangeGachaAnimation(int no, GachaAnimType type, GachaEffectType eff_type = GachaEffectType.N_R) {
		Animator anim = null;
		string play_name = string.Empty;

		if (no < 0 || 1 < no) {
			return ;
		}

		switch (no) {
		case 0:
			anim = crane_normal.GetComponent<Animator>();
			break;
		
		case 1:
			anim = crane_rare.GetComponent<Animator>();
			break;
		}
		
		if (anim == null) {
			return ;
		}
		
		switch (type) {
		case GachaAnimType.WAIT:
			play_name = "Wait";
			break;
		
		case GachaAnimType.PLAY:
			play_name = "Play";
			Debug.Log("gacha anim before : " + anim.GetInteger("rare_value"));
			anim.SetInteger("rare_value", (int)eff_type);
			Debug.Log("gacha anim after : " + anim.GetInteger("rare_value"));
			break;
		}
		
		anim.Play(play_name);
	}

	/// <summary>
	/// Circle test in x and y only, ignoring z: (0,0) against (0.3,0.4) is 0.5 apart, a hit for
	/// radii 0.1 and 0.5.
	/// </summary>
	public bool IsHitCircle(Vector3 pos1, float r1, Vector3 pos2, float r2) {
		Vector3 subs = pos2 - pos1;
		float dist = Mathf.Sqrt(subs.x * subs.x + subs.y * subs.y);
		if (dist <= (r1 + r2)) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns the first child of tower_rt, or null when it has none.
	/// </summary>
	private GameObject GetTower(int idx) {
		foreach (Transform tr in tower_rt) {
			return tr.gameObject;
		}

		return null;
	}


	//< ポップアップで見せた個数 (１分単位) を加算待ちの資材に足す (次の送信でサーバーへ)
	private void getMaterial(int popId)
	{
		UserParameter.Instance.addMaterial += getMaterialCount;
		UserParameter.Instance.SetEntry(UserParameter.Instance.GetEntry());

		if (ump_mod != null) {
	        ump_mod.SetMaterialText(UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()), true);
		}
	}

	/// <summary>
	/// Ignored once a scene change is pending; saves scene name, time and materials, then sends
	/// pending materials in mode 0 before moving to "home".
	/// </summary>
	public void homeButton() {
		if (!is_next_scene) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);
			//< ゲーム情報のバックアップ
			string ScenaName = this.GetMySceneName();
			SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
			sp.Scene = ScenaName;
			sp.FinalTime = SE.NetClient.ServerControl.Instance.ServerTime;
			
			//< マテリアルのバックアップ
			if (material_obj.transform.childCount > 0) {
				MaterialManager.BackupSave(ref sp);
			}
			SetSuspendMaterials(sp);
			UserParameter.Instance.SetSuspendParameter(sp);

			state = State.COMM_WAIT;
			// 画面遷移時に資材加算の通信を行う
			SetNextSceneAddMaterial(0);
			is_next_scene = true;
			next_scene_name = "home";
		}
	}
	
	public void editButton() {
	}

	/// <summary>
	/// Only from NONE; without storage write permission it shows the permission popup instead of
	/// capturing.
	/// </summary>
	public void CaptureButton() {
		if (state == State.NONE) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);

			if (!PermissionUtility.Check(PermissionUtility.EnumPermission.WRITE_EXTERNAL_STORAGE)) {
				state = State.CAPTURE_NOT_PERMISSION;
			}
			else {
				state = State.CAPTURE_OUT;
				hp_mod.HeaderPanelOut();
			}
		}
	}

	/// <summary>
	/// Only from NONE with no config or shop open; stores the state to come back to.
	/// </summary>
	public void AdMovieButton() {
		if (state == State.NONE
		 && state2 == State2.NONE
		) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);

			backup_state = state;
			state = State.ADMOVIE_START;
		}
	}
	
	/// <summary>
	/// Same gate as AdMovieButton; RouletteProcess picks up ROULETTE_BEFORE on the next frame.
	/// </summary>
	public void RouletteButton() {
		if (state == State.NONE 
		 && state2 == State2.NONE
		) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);

			backup_state = state;
			state = State.ROULETTE_BEFORE;
		}
	}
	
	/// <summary>
	/// From NONE it opens the main menu; while the unit menu is open it closes it and chains to the
	/// main menu; while the main menu is open it closes it.
	/// </summary>
	public void menuButton() {
		if (state3 == SceneMain.State3.UNIT_MENU) {
			return ;
		}

		if (state3 == State3.NONE
		 || state3 == State3.UNIT_MENU
		 || state3 == State3.UNIT_MENU_WAIT
		 || state3 == State3.MENU_WAIT
		) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);
			
			if (state3 == State3.UNIT_MENU || state3 == State3.UNIT_MENU_WAIT) {
				state3 = State3.MENU_CLOSE;
				nextState3 = State3.MENU;
			}
			else if (state3 == State3.MENU_WAIT) {
				state3 = State3.MENU_CLOSE;
				nextState3 = State3.NONE;
			}
			else {
				state3 = State3.MENU;
			}
		}
	}
	
	/// <summary>
	/// Ignored during a scene change, at tutorial steps 12 and 15, and while state3 is MENU;
	/// otherwise toggles the unit menu, closing the main menu first if it is open.
	/// </summary>
	public void unitMenuButton() {
		if (!is_next_scene) {
			if (usrEntry.tutorial_id == 12 || usrEntry.tutorial_id == 15) {		//< 16は次の回で飛ばされる(次つながらないのでつめつめ
				return ;
			}
			
			if (state3 == State3.MENU) {	//< クローズが間に合ってなく残っているのでいじかなしい
				return ;
			}

			if (state3 == State3.NONE
			 || state3 == State3.MENU
			 || state3 == State3.MENU_WAIT
			 || state3 == State3.UNIT_MENU_WAIT
			) {
				SoundManager.Instance.playSE(SoundDefine.SE_OK);
				
				if (state3 == State3.MENU || state3 == State3.MENU_WAIT) {
					state3 = State3.MENU_CLOSE;
					nextState3 = State3.UNIT_MENU;
				}
				else if (state3 == State3.UNIT_MENU_WAIT) {
					state3 = State3.MENU_CLOSE;
					nextState3 = State3.NONE;
				}
				else {
					state3 = State3.UNIT_MENU;
				}
			}
		}
	}
	
	/// <summary>
	/// Island 1 needs no loading and marks the background as loaded; other ids show the loading
	/// display and request the bundle, which onUpdate polls.
	/// </summary>
	public void ChangeBackground(int id, int sky_r, int sky_g, int sky_b) {
		if (id == 1) {		// 島１はこうするしかないのがなんとも
			Sprite sp = BackGroundSprite[0];
			isBgLoad = true;
		}
		else {
			Module.GetInstance().ShowNowLoading(Module.NowLoadingType.CTLD);
			bgFileName = backgroundFilename[id];
			if (id == 12) {
				bgObject = ABMBufferManager.getAnObject(string.Format("background{0:00}_1", id), bgFileName, false); 
			}
			else {
				bgObject = ABMBufferManager.getAnObject(string.Format("background{0:00}", id), bgFileName, false);
			}	
			isBgLoad = false;
		}
		
		// Sky colour components come in as 0 to 255 and are scaled to 0 to 1.
		cam.backgroundColor = new Color((float)sky_r / 255.0f, (float)sky_g / 255.0f, (float)sky_b / 255.0f);
	}
	
	private void ChangeBackgroundEnd(Sprite sp) {
		ground_obj.GetComponent<Image>().sprite = sp;
	}
	
	/// <summary>
	/// Redraws orbs, jewels (game plus social) and materials from the stored entry.
	/// </summary>
	public void rewriteInformation() {
        hp_mod.SetOrbText(UserParameter.Instance.GetEntry().game_orb, true);
        hp_mod.SetJewelText(UserParameter.Instance.GetEntry().game_jewel
        					+ UserParameter.Instance.GetEntry().social_jewel
        					, true
        );
        ump_mod.SetMaterialText(UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()), true);
	}
	
	public void rewriteMaterial() {
        ump_mod.SetMaterialText(UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()), true);
    }
	
	public void rewriteJewel() {
        hp_mod.SetJewelText(UserParameter.Instance.GetEntry().game_jewel
        					+ UserParameter.Instance.GetEntry().social_jewel
        					, true
        );
    }
	
	public void DisablePanel(bool flag) {
		hp_mod.DisablePanel(flag);
	}
	
	/// <summary>
	/// During the tutorial, makes the main menu object active with its image off.
	/// </summary>
	public void mainMenuDisp() {
		DataBase.UsrEntry entry = UserParameter.Instance.GetEntry();
		if (entry.tutorial_id < Define.TUTORIAL_END) {		//< 0はroot
			UnitMenuObj[2].SetActive(true);
			UnitMenuObj[2].GetComponent<Image>().enabled = false;
		}
	}
	
	
	//< MatrialManagerの施設移動、SceneMainのその他と分類する(20150706 16:30)
	private void OnApplicationPause(bool pauseStatus)
	{
		//< ポーズになったらする処理
	    if (pauseStatus) {
			//< ゲーム情報のバックアップ
			string ScenaName = this.GetMySceneName();
			// On pause, saves scene name, server time, pending materials and field materials; on
			// resume, flags the time-away grant if the formation holds a collecting character.
			SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
			sp.Scene = ScenaName;
			sp.FinalTime = SE.NetClient.ServerControl.Instance.ServerTime;
			sp.addMaterial = UserParameter.Instance.addMaterial;
			
			//< マテリアルのバックアップ
			if (material_obj.transform.childCount > 0) {
				MaterialManager.BackupSave(ref sp);
			}
			SetSuspendMaterials();
			UserParameter.Instance.SetSuspendParameter(sp);
	    }
	    else {
	        Debug.Log("OnApplicationPause in  except UnityEditor");
			
			// Any slot holding character 26 or 27 sets getMaterialFlag, which State.NONE turns
			// into the server-time check.
			DataBase.UsrFormation usrFormation = UserParameter.Instance.GetFormation(0);
			DataBase.UsrPlayer[] usrPlayer = new DataBase.UsrPlayer[4];
			usrPlayer[0] = UserParameter.Instance.GetPlayerFromPlayerID(usrFormation.player_id_1);
			usrPlayer[1] = UserParameter.Instance.GetPlayerFromPlayerID(usrFormation.player_id_2);
			usrPlayer[2] = UserParameter.Instance.GetPlayerFromPlayerID(usrFormation.player_id_3);
			usrPlayer[3] = UserParameter.Instance.GetPlayerFromPlayerID(usrFormation.player_id_4);
			
			getMaterialFlag = false;
			for (int i = 0; i < usrPlayer.Length; i++) {
				if (usrPlayer[i] != null) {
					if (usrPlayer[i].character_id == 26 || usrPlayer[i].character_id == 27) {
						getMaterialFlag = true;
						break;
					}
				}
			}
	    }
	}
	
	

	//< MatrialManagerの施設移動、SceneMainのその他と分類する(20150706 16:30)
	private void RecoveryMaterials() {
		//< 読込時は資材の位置とかは決まってるから
		SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
		// Clears all field materials, then recreates saved ones with their position and rotation.
		MaterialManager.RemoveAll();
		
		//< ロストがあるからTotalから20上限に変更(20150803)
		for (int i = 0; i < sp.MaterialIds.Length; i++) {
			// A zero id ends the list; SetSuspendMaterialsClear zeroes every slot before saving,
			// so the saved entries are always followed by zeros.
			if (sp.MaterialIds[i] == 0) {
				break;
			}
			GameObject obj = MaterialManager.MakeMaterialObject(sp.MaterialIds[i], 0, false);
			obj.GetComponent<MaterialObject>().Recovery(
				sp.MaterialPositionX[i],
				sp.MaterialPositionY[i],
				sp.MaterialRotate[i]
			);
		}
	}
	/// <summary>
	/// Zeroes every saved mine id.
	/// </summary>
	public void SetSuspendMineClear(SuspendParam suspendParam)
	{
		for (int i=0; i<suspendParam.AppearMineIds.Length;++i)
		{
			suspendParam.AppearMineIds[i] = 0;
		}
	}
	
	//< MatrialManagerの施設移動、SceneMainのその他と分類する(20150706 16:30)
	public void SetSuspendMaterialsClear(SuspendParam suspendParam)
	{
		// Zeroes every material slot so that no stale entries from an earlier save remain.
		for (int i=0; i<suspendParam.MaterialIds.Length;++i)
		{
			suspendParam.MaterialIds[i] = 0;
			suspendParam.MaterialPositionX[i] = 0;
			suspendParam.MaterialPositionY[i] = 0;
			suspendParam.MaterialRotate[i] = 0;
		}
	}
	
	//< MatrialManagerの施設移動、SceneMainのその他と分類する(20150706 16:30)
	public void SetSuspendMaterials() {
		// Reads the stored SuspendParam, fills its material slots and writes it back.
		SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
		SetSuspendMaterials(sp);
		UserParameter.Instance.SetSuspendParameter(sp);
	}
	
	//< MatrialManagerの施設移動、SceneMainのその他と分類する(20150706 16:30)
	public void SetSuspendMaterials(SuspendParam suspendParam) {
		//< 状態とシーン名は違う場所でセットされる
		SetSuspendMaterialsClear(suspendParam);
		// Fills the slots from index 0 in child order and stops when they are full.
		int num = 0;

		//< マテリアルの座標をセーブ
		foreach (MaterialObject mat_obj in material_obj.GetComponentsInChildren<MaterialObject>()) {
			// Materials being collected are not saved, so they do not come back after a restore.
			if (suspendParam.MaterialIds.Length <= num) {		//< at the end
				break;
			}
			//< 回収するよていのワークはセーブしない
			if (mat_obj.GetState() == MaterialObject.State.COLLECT_START
			 || mat_obj.GetState() == MaterialObject.State.COLLECT_ING
			 || mat_obj.GetState() == MaterialObject.State.COLLECT_END
			) {
				continue ;
			}

			RectTransform rtAA = mat_obj.GetComponent<RectTransform>();
			suspendParam.MaterialIds[num] = mat_obj.GetId();
			// Settled materials save their current position; materials still moving save their
			// landing point, so a restore places them where they would have come to rest.
			if (mat_obj.GetState() == MaterialObject.State.APPEAR_END) {
				suspendParam.MaterialPositionX[num] = rtAA.anchoredPosition.x;
				suspendParam.MaterialPositionY[num] = rtAA.anchoredPosition.y;
				suspendParam.MaterialRotate[num] = rtAA.eulerAngles.z;
			}
			else {
				suspendParam.MaterialPositionX[num] = mat_obj.GetMoveEndPos().x;
				suspendParam.MaterialPositionY[num] = mat_obj.GetMoveEndPos().y;
				suspendParam.MaterialRotate[num] = rtAA.eulerAngles.z;
			}
			num++;			
		}
	}
	
	/// <summary>
	/// Shows the number as two digits at size 72 in colour 2.
	/// </summary>
	public void ShowTowerGoalGuide(int number) {
		FontManager fm = tower_leave_rt.GetComponent<FontManager>();
		tower_leave_rt.gameObject.SetActive(true);
		fm.Initialize(number, 72);
		fm.SetFontColor(2);
		fm.SetFigureString( string.Format("{0:00}", number));
	}
	
	public void HideTowerGoalGuide() {
		tower_leave_rt.gameObject.SetActive(false);
	}

	public void debug_button() {
		TowerManager.Instance.MakeTopTowerAdd();
	}

	public bool IsOpenUI() {
		return is_open_ui;		//< Uiが全部消えた状態のフラグ
	}

	/// <summary>
	/// Only from NONE: hides the menus, sets the drop count, turns input off and starts by centring
	/// the map.
	/// </summary>
	public static void CraneBasketOutStart(float i_max) {
		if (cout_state == CraneOutState.NONE) {
			if (instance != null) {
				instance.eraseMainMenu(true);
			}
			crane_basket_out_max = i_max;
			Module.EventSystemActive(false);
			cout_state = CraneOutState.MOVE_CENTER;
		}
	}
	
	public CraneOutState GetCraneOutState() {
		return cout_state;
	}
	
	/// <summary>
	/// Returns null before onCreate or for an unknown key.
	/// </summary>
	public static GameObject GetMainObject(EnumMainObject enum_main_obj) {
		if (instance == null) {
			return null;
		}

		switch (enum_main_obj) {
		case EnumMainObject.MAIN_CAMERA:
			return instance.cam.gameObject;

		case EnumMainObject.CANVAS:
			return instance.main_canvas.gameObject;

		case EnumMainObject.SORTING_CANVAS_1:
			return instance.effect_add_canvases[0].gameObject;

		case EnumMainObject.SORTING_CANVAS_2:
			return instance.effect_add_canvases[1].gameObject;

		case EnumMainObject.SORTING_CANVAS_3:
			return instance.effect_add_canvases[2].gameObject;

		case EnumMainObject.BETWEEN_CANVAS:
			return instance.effect_add_canvases[3].gameObject;

		case EnumMainObject.UI_CANVAS:
			return instance.effect_add_canvases[4].gameObject;

		case EnumMainObject.MAIN_SCROLL_OBJ:
			return instance.scroll_rect_obj.gameObject;

		case EnumMainObject.MAIN_SCROLL_CONTENT:
			return instance.scroll_bg_obj.gameObject;

		case EnumMainObject.MAIN_TOWER:
			return instance.tower_rt.gameObject;
			
		case EnumMainObject.MAIN_MINE:
			return instance.mine_rt.gameObject;
			
		case EnumMainObject.MAIN_MINE_ICON:
			return instance.mine_icon_rt.gameObject;
			
		case EnumMainObject.MAIN_MATERIAL:
			return instance.material_obj;
			
		case EnumMainObject.MAIN_TEMOTTE:
			return instance.temotte_obj;

		case EnumMainObject.MAIN_PILON:
			return instance.pilon_obj;


		case EnumMainObject.MAIN_SCROLL_BUTTON_OBJ_0:
			return instance.scrollButtonObj[0];

		case EnumMainObject.MAIN_SCROLL_BUTTON_OBJ_1:
			return instance.scrollButtonObj[1];
			
		case EnumMainObject.MAIN_AD_BUTTON_OBJ:
			return instance.HeadderObj[2];
			
		case EnumMainObject.MAIN_ROULETTE_BUTTON_OBJ:
			return instance.HeadderObj[3];
		}
		
		return null;
	}
	
	/// <summary>
	/// Cleared during a frame by scroll buttons, tower control or tower building to block touch
	/// handling.
	/// </summary>
	private bool is_scroll_enabled = true;

	/// <summary>
	/// y is reported relative to SCROLL_INIT_Y, so the default position gives y 0.
	/// </summary>
	public UnityEngine.Vector2 GetScrollValue()
	{
		Vector2 scroll_value = scroll_bg_obj.GetComponent<RectTransform>().anchoredPosition;
		scroll_value.y -= SCROLL_INIT_Y;

		return scroll_value;
	}
	
	public void reloadUsrEntry()
	{
		usrEntry = UserParameter.Instance.GetEntry();
	}
	
	/// <summary>
	/// Tutorial window callback: a negative finger_id releases the finger; otherwise the finger is
	/// created if needed and placed by tutorial id, and for ids other than 30 only the listed
	/// finger ids change its position.
	/// </summary>
	private void dispFinger(int mst_tutorial_id, int finger_id)
	{
		if (mst_tutorial_id == 30) {
			if (finger_id < 0) {
				if (fingerObj != null) {
					fingerObj.Release();
					fingerObj = null;
				}
			}
			else {
				if (fingerObj == null) {
					fingerObj = FingerObj.makeFigureObj(rootObj.transform);
				}
				fingerObj.setPosition(FingerObj.Position.MAIN_MENU);
				fingerObj.setActive(true);
			}
		}
		
		if (mst_tutorial_id == 110) {
			if (finger_id < 0) {
				if (fingerObj != null) {
					fingerObj.Release();
					fingerObj = null;
				}
			}
			else {
				if (fingerObj == null) {
					fingerObj = FingerObj.makeFigureObj(rootObj.transform);
				}
				switch (finger_id) {
				case 15:
					fingerObj.setPosition(FingerObj.Position.MAIN_MENU2);
					break;
				
				case 16:
					fingerObj.setPosition(FingerObj.Position.MAIN_FORMATION);
					break;
				}
				fingerObj.setActive(true);
			}
		}
		
		if (mst_tutorial_id == 120) {
			if (finger_id < 0) {
				if (fingerObj != null) {
					fingerObj.Release();
					fingerObj = null;
				}
			}
			else {
				if (fingerObj == null) {
					fingerObj = FingerObj.makeFigureObj(rootObj.transform);
				}
				
				switch (finger_id) {
				case 17:
					fingerObj.setPosition(FingerObj.Position.MAIN_COMMAND);
					break;
				}
				fingerObj.setActive(true);
			}
		}
		
		// ルーレット開始チュートリアル
		if (mst_tutorial_id == 300) {
			if (finger_id < 0) {
				if (fingerObj != null) {
					fingerObj.Release();
					fingerObj = null;
				}
			}
			else {
				if (fingerObj == null) {
					fingerObj = FingerObj.makeFigureObj(rootObj.transform);
				}
				
				switch (finger_id) {
				case 18:
					fingerObj.setPosition(FingerObj.Position.MAIN_ROULETTE);
					break;
				}
				fingerObj.setActive(true);
			}
		}
		
		// 島３クリア後のルーレットチュートリアル
		if (mst_tutorial_id == 310) {
			if (finger_id < 0) {
				if (fingerObj != null) {
					fingerObj.Release();
					fingerObj = null;
				}
			}
			else {
				if (fingerObj == null) {
					fingerObj = FingerObj.makeFigureObj(rootObj.transform);
				}
				
				switch (finger_id) {
				case 19:
					fingerObj.setPosition(FingerObj.Position.MAIN_BATTLE_WIN);
					break;
				}
				fingerObj.setActive(true);
			}
		}
	}
	
	/// <summary>
	/// Status 16 opens the unit menu once, stepping ActionMenu right away, and returns whether it
	/// is open. Any other status closes a menu opened this way and returns true only once state3 is
	/// back to NONE.
	/// </summary>
	private bool mainMenuControl(int mst_tutorial_id, int status) {
		if (status == 16) {
			if (mmcStatus == 16) {
				return true;
			}
			mmcStatus = 16;
			state3 = SceneMain.State3.UNIT_MENU;
			ActionMenu();
			if (sceneUnitObj.IsMenuOpen()) {
				return true;
			}
			return false;
		}
		
		if (mmcStatus == 16) {
			mmcStatus = 0;
			state3 = State3.MENU_CLOSE;
			nextState3 = State3.NONE;
		}
		ActionMenu();
		if (state3 != State3.NONE) {
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Both scroll buttons slide in or out using the user's scroll_button option.
	/// </summary>
	public void scrollMenuIn() {
		DataBase.UsrOption option = UserParameter.Instance.GetOption();
		scroll_menu[0].scrollMenuIn(option.scroll_button);
		scroll_menu[1].scrollMenuIn(option.scroll_button);
	}
	
	public void scrollMenuOut() {
		DataBase.UsrOption option = UserParameter.Instance.GetOption();
		scroll_menu[0].scrollMenuOut(option.scroll_button);
		scroll_menu[1].scrollMenuOut(option.scroll_button);
	}

	/// <summary>
	/// Option value 2 keeps the buttons disabled whatever is asked.
	/// </summary>
	public void scrollMenuEnabled(bool is_enabled) {
		DataBase.UsrOption option = UserParameter.Instance.GetOption();
		if (option.scroll_button == 2) {
			is_enabled = false;
		}
		scroll_menu[0].scrollMenuEnable(is_enabled);
		scroll_menu[1].scrollMenuEnable(is_enabled);
	}
	
	/// <summary>
	/// Reads only the first scroll button, as both are driven together.
	/// </summary>
	public bool IsScrollMenuDisp() {
		return scroll_menu[0].IsScrollMenuDisp();
	}
}
