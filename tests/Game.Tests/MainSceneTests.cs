using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestEnv;

/// <summary>
/// The jobs of the main scene ("home": SceneMain with the tower and the mines) against the server stand-in.
/// </summary>
public class MainSceneTests : IDisposable
{
	// The log of the test: the engine stand-in writes there what a frame threw.
	readonly System.IO.StringWriter log = new System.IO.StringWriter();
	readonly System.IO.TextWriter stdout = Console.Out;

	public MainSceneTests()
	{
		Console.SetOut(log);
	}

	public void Dispose()
	{
		Console.SetOut(stdout);
		string text = log.ToString();
		int at = text.IndexOf("Exception");
		Assert.True(at < 0, at < 0 ? "" : text.Substring(Math.Max(0, at - 40), Math.Min(600, text.Length - Math.Max(0, at - 40))));
	}

	// The build button held (its pointer-down handler) charges the panel from the material; the
	// full gauge builds the floor (on island 1 each costs 1000) and sends the cost to the server.
	// Short of the next floor's cost, the held button leaves the panel waiting: nothing is sent.
	[Fact]
	public void HoldingBuildButtonBuildsFloorAndServerChargesItsCost()
	{
		User u = StartHome(s => { s.Entry["game_material_"] = "1500"; s.Entry["tower_num"] = 1; });
		TowerBuildPanel panel = main.tower_build_panel;

		panel.button_down();
		Assert.True(Host.RunUntil(() => TowerManager.Instance.GetState() != TowerManager.State.NONE, 60));
		panel.button_up();
		Assert.True(Host.RunUntil(() => (int)u.Entry["tower_num"] == 2, 300));
		Assert.Equal("500", (string)u.Entry["game_material_"]);
		Assert.True(Host.RunUntil(() => TowerManager.Instance.GetState() == TowerManager.State.NONE, 600));
		Assert.Equal(2, UserParameter.Instance.GetEntry().tower_num);
		Assert.Equal(500, UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()));

		int sent = Requests("SetPlayerAndEntry");
		panel.button_down();
		Host.RunFrames(60);
		Assert.False(panel.IsCharge());
		Assert.Equal(TowerBuildPanel.Mode.NEXT_FLOOR, panel.GetMode());
		Assert.Equal(TowerManager.State.NONE, TowerManager.Instance.GetState());
		Assert.Equal(sent, Requests("SetPlayerAndEntry"));
	}

	// A worker digs a mine and a material drops; a tap on it collects it into
	// UserParameter.addMaterial, and leaving for home sends that to the server.
	[Fact]
	public void DugMaterialTappedIsCollectedAndSentOnLeaving()
	{
		// A quick walker (move_offset), so that the walk to a mine is short.
		User u = StartHome(s => Hire(s, 1)["move_offset"] = 200);
		MaterialObject mat = null;
		Assert.True(Host.RunUntil(() => (mat = main.material_obj.GetComponentsInChildren<MaterialObject>()
			.FirstOrDefault(m => m.GetState() == MaterialObject.State.APPEAR_END)) != null, 600));
		int worth = mat.GetId() == 6 ? 1500 : mat.GetId() == 7 ? 500000 : 50;

		Tap(mat.transform.position);
		Assert.Equal(worth, UserParameter.Instance.addMaterial);
		main.homeButton();
		Assert.True(Host.RunUntil(() => (string)u.Entry["game_material_"] == worth.ToString(), 60));
		Assert.Equal(0, UserParameter.Instance.addMaterial);
		Assert.Equal(worth, UserParameter.Instance.GetEntry().game_material);
	}

	// Back from a pause of three and a half minutes with an auto collector in the team, the
	// scene asks the server's time, offers the collected material in a popup; on OK its count is
	// sent with the next entry update and the server keeps it.
	[Fact]
	public void ResumeAfterPauseGrantsOfflineCollectorsMaterial()
	{
		// The host sends the pause as the engine does; the time saved at the pause is moved back by
		// the time away.
		User u = StartHome(s => Hire(s, 27));
		MethodInfo pause = typeof(SceneMain).GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.NonPublic);
		pause.Invoke(main, new object[] { true });
		SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
		sp.FinalTime = sp.FinalTime.AddSeconds(-210);
		UserParameter.Instance.SetSuspendParameter(sp);
		pause.Invoke(main, new object[] { false });

		PopupWindow popup = main.PopupObj[0].GetComponent<PopupWindow>();
		Assert.True(Host.RunUntil(() => State(main) == "GET_MATERIAL_WAIT", 100));
		Assert.EndsWith("』を離れている間に3個の資材を取得しました", popup.popupText[0].text);
		Host.RunFrames(12);
		popup.popupObj[PopupWindow.EXEC_BUTTON].GetComponent<Button>().onClick.Invoke();
		Assert.True(Host.RunUntil(() => State(main) == "NONE", 30));
		main.homeButton();
		Assert.True(Host.RunUntil(() => (string)u.Entry["game_material_"] == "3", 60));
		Assert.Equal(3, UserParameter.Instance.GetEntry().game_material);
	}

	// A tired worker's balloon drink button: one drink fewer at the server, the worker full again.
	[Fact]
	public void TiredWorkersDrinkButtonUsesADrinkAndRefillsHim()
	{
		User u = StartHome(s => { Hire(s, 1)["hp"] = 5; Give(Define.ITEM_TYPE_ITEM, Define.ITEM.EXP_POTION, 2); });
		Transform drink = null;
		Assert.True(Host.RunUntil(() => (drink = main.temotte_obj.transform.Find("Servent_001/balloon/DrinkButton")) != null
			&& drink.gameObject.activeInHierarchy, 100));
		ServentChara sc = drink.parent.parent.GetComponent<ServentChara>();

		drink.GetComponent<Button>().onClick.Invoke();
		Assert.True(Host.RunUntil(() => u.ItemNum(Define.ITEM.EXP_POTION) == 1, 60));
		Host.RunFrame();
		Assert.Equal(1, UserParameter.Instance.GetItemId(Define.ITEM.EXP_POTION).item_num);
		Assert.Equal(100, sc.GetUsrPlayer().hp);
		Assert.Equal(100, UserParameter.Instance.GetPlayerFromCharacterID(1).hp);
		Assert.False(drink.gameObject.activeInHierarchy);
	}

	// The formation card of a tired worker: its recovery button fills him locally; its drink
	// button, confirmed, uses a drink at the server and fills him again.
	[Fact]
	public void FormationCardRecoversFreeAndWithADrink()
	{
		User u = StartHome(s => { Hire(s, 1)["hp"] = 5; Give(Define.ITEM_TYPE_ITEM, Define.ITEM.EXP_POTION, 1); });
		DataBase.UsrPlayer p = UserParameter.Instance.GetPlayerFromCharacterID(1);
		FormationWin card = main.SubObj[0].GetComponent<FormationWin>();
		card.Initialize(p, 1, null);	// as the unit menu shows formation slot 1 on its card
		Host.RunFrame();

		card.button[0].onClick.Invoke();
		Assert.Equal(100, p.hp);
		Assert.Equal(p.temo_max_count + p.temo_offset, p.temo_count);
		Assert.False(Sent(u, "useItem"));

		p.hp = 5;
		Host.RunFrame();
		Assert.True(card.partsObj[5].activeSelf && card.button[1].interactable);
		card.button[1].onClick.Invoke();
		PopupWindow confirm = null;
		Assert.True(Host.RunUntil(() => (confirm = card.root_obj.GetComponentInChildren<PopupWindow>()) != null, 5));
		Host.RunFrames(12);
		confirm.popupObj[PopupWindow.OK_BUTTONL].GetComponent<Button>().onClick.Invoke();
		Assert.True(Host.RunUntil(() => card.GetStatus() == FormationWin.State.NONE && u.ItemNum(Define.ITEM.EXP_POTION) == 0, 60));
		Assert.Equal(100, p.hp);
		Assert.Equal(0, UserParameter.Instance.GetItemId(Define.ITEM.EXP_POTION).item_num);
	}

	// The silver crane: one draw on its bar's handle costs 100 material at the server, and the
	// drawn worker is shown and joins UserParameter's players and collection; ten draws show ten;
	// short of a draw's cost, the player gets the notice and nothing is drawn.
	[Fact]
	public void CraneDrawsOneThenTenForMaterialThenOnlyNotices()
	{
		User u = StartHome(s => s.Entry["game_material_"] = "1150");
		Assert.Equal(1, Draw(null));
		Assert.Equal("1050", (string)u.Entry["game_material_"]);
		int drawn = (int)u.Players.Single()["character_id"];
		Assert.Equal(drawn, UserParameter.Instance.GetPlayerAll().Single().character_id);
		Assert.Contains(UserParameter.Instance.GetCollectionAll(), c => c.item_id == drawn);

		Assert.Equal(10, Draw(bar => bar.ButtonObj[6].GetComponent<Button>().onClick.Invoke()));
		Assert.Equal("50", (string)u.Entry["game_material_"]);
		Assert.Equal(50, UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()));
		Assert.Equal(u.Players.Select(p => (int)p["character_id"]).OrderBy(i => i),
			UserParameter.Instance.GetPlayerAll().Select(p => p.character_id).OrderBy(i => i));

		int draws = Requests("ExecuteAndRegisterGacha"), players = u.Players.Count;
		CraneObject crane = main.crane_normal.GetComponent<CraneObject>();
		crane.onButton();
		Assert.NotNull(main.gachaBarRootObj.GetComponentInChildren<GachaNotice>());
		Assert.Null(main.gachaBarRootObj.GetComponentInChildren<gachaBar>());
		Assert.True(Host.RunUntil(() => !crane.IsControl(), 100));
		Assert.Null(main.gachaBarRootObj.GetComponentInChildren<GachaNotice>());
		Assert.Equal(draws, Requests("ExecuteAndRegisterGacha"));
		Assert.Equal(players, u.Players.Count);
	}

	// The silver crane's button, the bar (choose sets the count) and its handle held until the
	// draw; then a tap on each result shown until the crane is idle. Gives the results shown.
	static int Draw(Action<gachaBar> choose)
	{
		CraneObject crane = main.crane_normal.GetComponent<CraneObject>();
		crane.onButton();
		gachaBar bar = null;
		Assert.True(Host.RunUntil(() => (bar = main.gachaBarRootObj.GetComponentInChildren<gachaBar>()) != null, 5));
		Host.RunFrames(10);
		if (choose != null) choose(bar);
		bar.tapGacha();
		Assert.True(Host.RunUntil(() => bar == null, 100));
		int shown = 0;
		GetWindow window = null;
		for (int i = 0; i < 2000 && crane.IsControl(); i++) {
			GetWindow now = main.gachaExecRootObj.GetComponentInChildren<GetWindow>();
			if (now != null && now != window) shown++;
			window = now;
			if (i % 20 == 19) Tap(Vector3.zero);
			Host.RunFrame();
		}
		Assert.False(crane.IsControl());
		return shown;
	}

	// With a ticket, the roulette button opens the wheel; a spin draws the roulette gacha at
	// the server, which takes a ticket and gives the prize that the wheel then shows.
	[Fact]
	public void RouletteSpinUsesTicketAndGivesPrize()
	{
		User u = StartHome(s => Give(Define.ITEM_TYPE_ITEM, Define.ITEM.SPIN, 1));
		main.HeadderObj[3].GetComponent<Button>().onClick.Invoke();
		RouletteWin win = null;
		Assert.True(Host.RunUntil(() => (win = main.rootObj.GetComponentInChildren<RouletteWin>()) != null, 60));
		Host.RunFrames(12);
		JObject before = (JObject)u.Entry.DeepClone();

		win.partsObj[3].GetComponent<Button>().onClick.Invoke();
		PopupWindow popup = null;
		Assert.True(Host.RunUntil(() => (popup = main.rootObj.GetComponentsInChildren<PopupWindow>().FirstOrDefault(w => w != main.PopupObj[0].GetComponent<PopupWindow>())) != null, 200));
		DataBase.MstGachaItem prize = (DataBase.MstGachaItem)Get(win, "mstGachaItem");
		Assert.EndsWith("\n" + prize.gacha_output_num + "個を入手しました", popup.popupText[0].text);
		// The user had no item but the ticket, which the spin took.
		int got = prize.item_type == Define.ITEM_TYPE_ITEM ? u.ItemNum(prize.item_id)
			: (int)double.Parse((string)u.Entry[Amounts[prize.item_type]]) - (int)double.Parse((string)before[Amounts[prize.item_type]]);
		Assert.Equal(prize.gacha_output_num, got);
		Assert.Equal(prize.item_type == Define.ITEM_TYPE_ITEM && prize.item_id == Define.ITEM.SPIN ? 1 : 0, u.ItemNum(Define.ITEM.SPIN));
		Assert.Equal(u.ItemNum(Define.ITEM.SPIN), UserParameter.Instance.GetItemId(Define.ITEM.SPIN).item_num);
	}

	// Where the server keeps each kind of prize (Define.ITEM_TYPE_*) other than items.
	static readonly Dictionary<int, string> Amounts = new Dictionary<int, string> {
		{ Define.ITEM_TYPE_GAME_JEWEL, "game_jewel" }, { Define.ITEM_TYPE_MATERIAL, "game_material_" }, { Define.ITEM_TYPE_ORB, "game_orb" } };

	// The header's jewel button opens the shop; a pack's buy button, confirmed, goes to billing.
	// As billing answers by default (not paid) nothing is bought and the shop is back; paid, the
	// server adds the pack's jewels.
	[Fact]
	public void JewelShopBuysPackOnlyWhenPaid()
	{
		User u = StartHome();
		main.hp_mod.jewel_panel.GetComponent<Button>().onClick.Invoke();
		Host.RunFrames(3);
		Transform buy = main.shopGameObject[1].transform.Find("Content/item_001");
		Assert.True(buy != null && buy.gameObject.activeInHierarchy);

		BuyFirstPack(buy);
		Assert.Equal(0, (int)u.Entry["social_jewel"]);
		Assert.False(Sent(u, "PurchaseChargingMoney"));

		Prime31.GoogleIAB.SetNextPurchaseResult(true);
		BuyFirstPack(buy);
		Assert.Equal(100, (int)u.Entry["social_jewel"]);
		Assert.Equal(100, UserParameter.Instance.GetEntry().social_jewel);
	}

	// The pack's buy button, OK on the confirmation, and frames until the shop takes input again.
	static void BuyFirstPack(Transform item)
	{
		item.GetComponent<ShopItemIcon>().otherObj[2].GetComponent<Button>().onClick.Invoke();
		PopupWindow confirm = main.PopupObj[0].GetComponent<PopupWindow>();
		Assert.True(Host.RunUntil(() => confirm.popupObj[PopupWindow.OK_BUTTONL].activeSelf, 5));
		Host.RunFrames(12);
		confirm.popupObj[PopupWindow.OK_BUTTONL].GetComponent<Button>().onClick.Invoke();
		Assert.True(Host.RunUntil(() => Get(main, "state2").ToString() == "JEWEL_SHOP_SITE_WAIT", 30));
		Assert.True(Host.RunUntil(() => Get(main, "state2").ToString() == "JEWEL_SHOP_IN_WAIT", 100));
		Assert.True(main.shopGameObject[1].activeSelf);
	}

	// The header's config button opens the settings; each switch changes UserParameter's option
	// and SoundManager's volume at once. Closing after the voice switch alone sends nothing; after
	// the others it sends the changed options.
	[Fact]
	public void ConfigSwitchesApplyAtOnceAndAreSavedOnClosing()
	{
		User u = StartHome();
		DataBase.UsrOption option = UserParameter.Instance.GetOption();
		ConfigWin win = OpenConfig();
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_VOICE);
		Assert.Equal(0, option.voice_volume);
		Assert.Equal(0f, SoundManager.Instance.voiceGlobalVolume);
		Press(win, ConfigWin.CONFIGOBJ_BACK_BUTTON);
		Assert.True(Host.RunUntil(() => win == null, 60));
		Assert.False(Sent(u, "SetOption"));

		win = OpenConfig();
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_SOUND);
		Assert.Equal(0, option.bgm_volume);
		Assert.Equal(0f, SoundManager.Instance.bgmGlobalVolume);
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_SE);
		Assert.Equal(0, option.se_volume);
		Assert.Equal(0f, SoundManager.Instance.seGlobalVolume);
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_PUSH);
		Assert.Equal(1, option.scroll_button);
		Press(win, ConfigWin.CONFIGOBJ_BACK_BUTTON);
		Assert.True(Host.RunUntil(() => win == null, 60));
		Assert.Equal(0, (int)u.Option["bgm_volume"]);
		Assert.Equal(0, (int)u.Option["se_volume"]);
		Assert.Equal(1, (int)u.Option["scroll_button"]);
		Assert.Equal(100, (int)u.Option["voice_volume"]);

		// Opening the user info saves the SE switched on; switched off again after it, closing
		// sends that too.
		win = OpenConfig();
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_SE);
		win.OnUsrInfoButtonClick();
		UsrInfoWin info = null;
		Assert.True(Host.RunUntil(() => (info = main.configRootObj.GetComponentInChildren<UsrInfoWin>()) != null, 30));
		Assert.Equal(100, (int)u.Option["se_volume"]);
		Host.RunFrames(12);
		info.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => State(win) == "CONFIG", 60));
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_SE);
		Press(win, ConfigWin.CONFIGOBJ_BACK_BUTTON);
		Assert.True(Host.RunUntil(() => win == null, 60));
		Assert.Equal(0, (int)u.Option["se_volume"]);
	}

	static ConfigWin OpenConfig()
	{
		main.HeadderObj[0].GetComponent<Button>().onClick.Invoke();
		ConfigWin win = null;
		Assert.True(Host.RunUntil(() => (win = main.configRootObj.GetComponentInChildren<ConfigWin>()) != null, 5));
		Host.RunFrames(12);
		return win;
	}

	static void Press(ConfigWin win, int part)
	{
		win.configObj[part].GetComponent<Button>().onClick.Invoke();
	}

	// --- the host's part (MainWindowTests uses it too) ------------------------------------------

	internal static SceneMain main;

	// A new player (TestEnv.NewUser; edit changes its records at the server), with the main scene
	// and the prefabs its jobs load registered.
	internal static User Boot(Action<User> edit = null)
	{
		User u = NewUser(edit);
		Host.RegisterScene("home", BuildHome);
		RegisterPrefabs();
		return u;
	}

	// Boot, then "home" loaded over the resident scene (made active as SceneBase makes a scene it
	// loads), waiting in SceneMain's NONE state with the fade in done.
	internal static User StartHome(Action<User> edit = null)
	{
		User u = Boot(edit);
		SceneManager.LoadSceneAsync("home", LoadSceneMode.Additive);
		Host.RunFrame();
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("home"));
		Assert.True(Host.RunUntil(() => SceneMain.GetInstance() == main && Fade.IsInEnd(), 100));
		return u;
	}

	// What the main scene holds: the script with the objects its fields name, under one canvas.
	static void BuildHome()
	{
		Transform canvas;
		SceneMain m = main = Scenes.Script<SceneMain>(out canvas);
		new GameObject("EventSystem");
		m.cam = new GameObject("Main Camera").AddComponent<Camera>();
		m.main_canvas = m.ui_canvas = canvas.GetComponent<Canvas>();
		m.scroll_rect_obj = Ui<ScrollRect>("Scroll", canvas);
		m.scroll_bg_obj = Ui("Content", m.scroll_rect_obj.transform);
		Transform bg = m.scroll_bg_obj.transform;
		m.effect_add_canvases = new Canvas[5];
		for (int i = 0; i < 5; i++) {
			m.effect_add_canvases[i] = Ui<Canvas>("EffectCanvas" + i, canvas);
			Ui("EffectsPanel", m.effect_add_canvases[i].transform);
		}
		m.BackGroundSprite = new Sprite[] { null };
		m.ground_obj = Ui("Ground", bg, typeof(Image));
		m.tower_rt = Rt("Tower", bg);
		m.tower_build_panel = BuildPanel(bg);
		m.island_parent_rt = Rt("IslandParent", bg);
		m.tower_add_panel_rt = Rt("TowerAdd", bg);
		m.tower_leave_rt = Font("TowerLeave", canvas).GetComponent<RectTransform>();
		m.tower_clear_grats = Ui("ClearGrats", canvas);
		m.temo_hasigo_rt = Rt("TemoHasigo", Rt("Window", bg));
		m.hasigo_obj = Rt("Hasigo", bg);
		m.mine_rt = Rt("Mine", bg);
		m.mine_icon_rt = Rt("MineIcon", bg);
		m.material_obj = Ui("Material", bg);
		m.temotte_obj = Ui("Temotte", bg);
		m.office_rt = Rt("Office", bg);
		m.collect_obj = Ui("Collect", canvas);
		m.pilon_obj = Ui("Pilon", bg);
		m.finger_ball = Ui("FingerBall", canvas, typeof(Image));
		m.boost_img = Font("Boost", canvas, typeof(Image)).GetComponent<Image>();
		m.rootObj = Ui("Root", canvas);
		Ui("RouletteParent", m.rootObj.transform);
		m.gachaBarRootObj = Ui("GachaBar", canvas);
		m.gachaExecRootObj = Ui("GachaExec", canvas);
		m.crane_normal = Crane("CraneNormal", bg);
		m.crane_rare = Crane("CraneRare", bg);
		HeaderPanel hp = Ui("Header", canvas, typeof(Image), typeof(HeaderPanel)).GetComponent<HeaderPanel>();
		hp.orb_text_obj = Ui("Orb", hp.transform);
		hp.jewel_text_obj = Ui("Jewel", hp.transform);
		hp.jewel_panel = Ui("JewelPanel", hp.transform, typeof(Image), typeof(Button));
		hp.jewel_panel.GetComponent<Button>().onClick.AddListener(m.jewelShopButton);
		m.hp_mod = hp;
		UnitMenuPanel ump = Ui<UnitMenuPanel>("UnitMenu", canvas);
		ump.material_text_obj = Ui("MaterialText", ump.transform);
		m.ump_mod = ump;
		UnitMenu(m, canvas);
		m.HeadderObj = new GameObject[] {
			Ui("ConfigButton", canvas, typeof(Image), typeof(Button), typeof(ConfigButton)), Ui("Capture", canvas),
			Ui("AdButton", canvas, typeof(Image), typeof(Button), typeof(RouletteButton)),
			Ui("RouletteButton", canvas, typeof(Image), typeof(Button), typeof(RouletteButton)) };
		m.HeadderObj[0].GetComponent<Button>().onClick.AddListener(m.configButton);
		m.HeadderObj[3].GetComponent<Button>().onClick.AddListener(m.RouletteButton);
		m.MenuObj = new GameObject[] { Ui("Menu0", canvas) };
		m.HeadderObj[2].GetComponent<RouletteButton>().menuObj = m.HeadderObj[3].GetComponent<RouletteButton>().menuObj = m.MenuObj[0];
		m.PopupObj = new GameObject[] { Popup(canvas).gameObject };
		m.shopGameObject = new GameObject[] { null, JewelShop(canvas) };
		m.configRootObj = Ui("ConfigRoot", canvas);
		m.configMask = Ui("ConfigMask", canvas);
		m.scrollButtonObj = new GameObject[] { ScrollButton("ScrollL", canvas, true), ScrollButton("ScrollR", canvas, false) };
		m.BPWinObj = Ui("BPWinParent", canvas);
		m.CaptureMenuObj = CaptureMenu(canvas, m.rootObj);
		m.CaptureMenuMask = Ui("CaptureMask", canvas);
		m.CaptureMenuMask.SetActive(false);
		m.NotCaptureObj = Ui("NotCapture", canvas);
	}

	// The unit menu: its window (active from the start, so that the list's Start has run before the
	// menu first fills it) with the unit list and the four formation cards, and the leader's
	// portrait beside it.
	static void UnitMenu(SceneMain m, Transform canvas)
	{
		GameObject win = Ui("UnitWin", canvas);
		m.UnitMenuObj = new GameObject[] { Ui("UnitMenu0", canvas), win, Ui("UnitMenu2", canvas, typeof(Image)) };
		m.unitMenuButtonObj = new GameObject[] { Ui("UnitButton", canvas, typeof(Image), typeof(Button)) };
		ServentScrollView list = Ui<ServentScrollView>("List", win.transform);
		list.content_obj = Ui("Content", list.transform);
		list.rootCanvas = m.ui_canvas;
		list.partsObj = Kids(list.transform, "Part", 4);
		m.ssv = new ServentScrollView[] { list };
		m.SubObj = new GameObject[4];
		for (int i = 0; i < 4; i++) {
			FormationWin fw = Ui<FormationWin>("Card" + i, win.transform);
			fw.transform.localPosition = new Vector3(-240 + i * 160, -300, 0);
			fw.rootCanvas = list.rootCanvas;
			fw.content_obj = Ui("Content", fw.transform);
			fw.root_obj = m.rootObj;
			fw.mask_obj = Ui("Mask", canvas);
			fw.frameObj = Kids(fw.transform, "Frame", 2);
			// The recovery count goes under the drink part [5]; the two recovery buttons are wired as
			// the prefab wires them.
			fw.partsObj = new GameObject[] { Ui("Chara", fw.transform, typeof(Image)), Ui("LU", fw.transform), Ui("RD", fw.transform),
				Ui("TemoNum", fw.transform), Ui("Recovery", fw.transform), Ui("Recovery2", fw.transform, typeof(RecoveryButton)) };
			fw.partsObj[1].transform.localPosition = new Vector3(-70, -90, 0);
			fw.partsObj[2].transform.localPosition = new Vector3(70, 90, 0);
			fw.partsObj[5].GetComponent<RecoveryButton>().partObj = Kids(fw.partsObj[5].transform, "Part", 3);
			fw.button = new Button[] { Ui<Button>("RecoveryButton", fw.transform), Ui<Button>("DrinkButton", fw.partsObj[5].transform) };
			fw.button[0].onClick.AddListener(fw.OnRecoveryButtonClick);
			fw.button[1].onClick.AddListener(fw.OnRecovery2ButtonClick);
			m.SubObj[i] = fw.gameObject;
		}
		m.serventImg = new Image[2];
		for (int i = 0; i < 2; i++) {
			ServentImage si = Ui("Portrait" + i, canvas, typeof(Image), typeof(ServentImage)).GetComponent<ServentImage>();
			si.myObj = new GameObject[] { si.gameObject };
			m.serventImg[i] = si.GetComponent<Image>();
		}
	}

	// The jewel shop, closed: the packs' "Content" and the "BackButton".
	static GameObject JewelShop(Transform parent)
	{
		GameObject o = Ui("JewelShop", parent, typeof(JewelShop));
		Ui("Content", o.transform);
		Ui("BackButton", o.transform, typeof(Button));
		o.SetActive(false);
		return o;
	}

	static GameObject Crane(string name, Transform parent)
	{
		GameObject o = Ui(name, parent, typeof(Image), typeof(CraneObject));
		o.GetComponent<CraneObject>().fadeMask = Ui("FadeMask", o.transform);
		o.GetComponent<CraneObject>().fadeObj = Ui("Fade", o.transform);
		return o;
	}

	static TowerBuildPanel BuildPanel(Transform parent)
	{
		TowerBuildPanel p = Ui<TowerBuildPanel>("BuildPanel", parent);
		p.rt = p.GetComponent<RectTransform>();
		p.next_rt = Rt("Next", p.transform);
		p.build_rt = Rt("Build", p.transform);
		p.fm = Font("Number", p.next_rt);
		p.number_fm = Font("NextNumber", p.build_rt);
		p.gage = Rt("Gage", p.build_rt);
		p.button = Ui("Button", p.build_rt, typeof(Image), typeof(Button)).GetComponent<Button>();
		return p;
	}

	// Digits drawn by a FontManager on a new object under parent.
	static FontManager Font(string name, Transform parent, params Type[] components)
	{
		GameObject o = Ui(name, parent, components);
		return Font(o, o);
	}

	static FontManager Font(GameObject on, GameObject content)
	{
		FontManager f = on.AddComponent<FontManager>();
		f.content_obj = content;
		return f;
	}

	// The prefabs the jobs load: each with the components and children its code reads.
	static void RegisterPrefabs()
	{
		CommonPrefabs();
		Host.RegisterPrefab("Prefab/Mine", () => {
			GameObject o = Ui("Mine", null, typeof(Image), typeof(Mask), typeof(MineObject));
			Ui("Mine", o.transform, typeof(Image));
			return o;
		});
		// A worker's first picture, as its animator would give it.
		Host.RegisterPrefab("Prefab/Temotte", () => {
			GameObject o = Ui("Temotte", null, typeof(Image), typeof(Animator));
			o.GetComponent<Image>().sprite = Resources.Load<Sprite>("images/Temotte/t0001/temo_wait_01");
			return o;
		});
		Host.RegisterPrefab("Prefab/ServentBalloon", () => {
			GameObject o = Ui("Balloon", null, typeof(Image), typeof(Button));
			Font(o, o);
			Ui("Timer", o.transform);
			Ui("DrinkOff", o.transform);
			GameObject drink = Ui("DrinkButton", o.transform, typeof(Image), typeof(Button));
			Font(drink, Ui("temotte_num", drink.transform));
			Font(drink, Ui("have_num", drink.transform));
			GameObject ad = Ui("ADButton", o.transform, typeof(Image), typeof(Button));
			Font(ad, Ui("temotte_num", ad.transform));
			return o;
		});
		Host.RegisterPrefab("Prefab/Material", () => Ui("Material", null, typeof(Image), typeof(MaterialObject)));
		Host.RegisterPrefab("Prefab/TemotteIcon", () => Ui("TemotteIcon", null, typeof(Image)));
		Host.RegisterPrefab("Prefab/Formation", () => Ui("Formation", null, typeof(Image)));
		Host.RegisterPrefab("Prefab/GachaBar", () => {
			// The handle first; [6] the ten-draw button.
			gachaBar b = Ui("GachaBar", null, typeof(Image), typeof(gachaBar)).GetComponent<gachaBar>();
			b.ButtonObj = Enumerable.Range(0, 8).Select(i => Ui("Button" + i, b.transform, typeof(Image), typeof(Button))).ToArray();
			b.ButtonObj[6].GetComponent<Button>().onClick.AddListener(b.onBtn10Button);
			b.textObj = Ui("Cost", b.transform);
			return b.gameObject;
		});
		Host.RegisterPrefab("Prefab/GachaNotice", () => {
			GachaNotice n = Ui<GachaNotice>("GachaNotice", null);
			n.subObj = new GameObject[] { Ui("Window", n.transform), Ui("Material", n.transform), Ui("Jewel", n.transform) };
			return n.gameObject;
		});
		Host.RegisterPrefab("Prefab/GetWindow", () => {
			GetWindow w = Ui<GetWindow>("GetWindow", null);
			w.img = Ui<Image>("Image", w.transform);
			w.name_text = Ui<Text>("Name", w.transform);
			w.msgText = Ui<Text>("Message", w.transform);
			w.button = Ui<Button>("Button", w.transform);
			w.newObj = Ui("New", w.transform);
			w.subObj = Enumerable.Range(0, 11).Select(i => Ui("Sub" + i, w.transform, typeof(Image))).ToArray();
			for (int i = 6; i < 10; i++) w.subObj[i].AddComponent<GachaStar>();
			w.namePlateObj = Ui<NamePlate>("NamePlate", w.transform);
			w.namePlateObj.textObject = Enumerable.Range(0, 3).Select(i => Ui<Text>("Text" + i, w.namePlateObj.transform)).ToArray();
			w.namePlateObj.textGameObj = w.namePlateObj.textObject.Select(t => t.gameObject).ToArray();
			w.namePlateObj.subObject = new GameObject[] { Ui("Rare", w.namePlateObj.transform, typeof(Image)), Ui("Attr", w.namePlateObj.transform, typeof(Image)) };
			return w.gameObject;
		});
		Host.RegisterPrefab("Prefab/RouletteWin", () => {
			// The root, wheel, needle, spin button (and its pressed look), ticket count and back button.
			RouletteWin w = Ui<RouletteWin>("RouletteWin", null);
			w.partsObj = Enumerable.Range(0, 7).Select(i => Ui("Part" + i, w.transform, typeof(Image), typeof(Button))).ToArray();
			w.partsObj[3].GetComponent<Button>().onClick.AddListener(w.onExecButtonClick);
			w.partsObj[6].GetComponent<Button>().onClick.AddListener(w.onBackButtonClick);
			return w.gameObject;
		});
		Host.RegisterPrefab("Prefab/ShopItemIcon", () => {
			// Name and price texts; icon image [1] and buy button [2].
			ShopItemIcon i = Ui("ShopItemIcon", null, typeof(Button), typeof(ShopItemIcon)).GetComponent<ShopItemIcon>();
			i.textObj = new Text[] { Ui<Text>("Name", i.transform), Ui<Text>("Price", i.transform) };
			i.otherObj = new GameObject[] { Ui("Frame", i.transform), Ui("Icon", i.transform, typeof(Image)), Ui("Buy", i.transform, typeof(Button)) };
			return i.gameObject;
		});
		ConfigPrefab();
		Host.RegisterPrefab("Prefab/UserInfo", () => {
			UsrInfoWin w = Ui<UsrInfoWin>("UserInfo", null);
			w.usrInfoObj = Kids(w.transform, "Obj", UsrInfoWin.USR_INFO_OBJ_MAX);
			w.textObj = Kids(w.transform, "Text", UsrInfoWin.TEXT_OBJ_MAX);
			w.textObj[UsrInfoWin.TEXT_OBJ_NAME].AddComponent<Text>();
			return w.gameObject;
		});
		Host.RegisterPrefab("Prefab/MailWin", () => {
			MailWin w = Ui<MailWin>("MailWin", null);
			w.mailWinObj = Kids(w.transform, "Obj", MailWin.MAIL_WIN_OBJ_MAX);
			w.content_obj = Ui("Content", w.mailWinObj[MailWin.SCROLL_VIEW].transform);
			w.finalPosObj = Ui("Final", w.content_obj.transform);
			return w.gameObject;
		});
		Host.RegisterPrefab("Prefab/StageIcon", () => {
			StageIcon icon = Ui<StageIcon>("StageIcon", null);
			icon.iconObj = Kids(icon.transform, "Obj", StageIcon.OBJ_MAX);
			icon.iconObj[StageIcon.OBJ_RANGE_TEXT].AddComponent<Text>();
			icon.iconObj[StageIcon.OBJ_WAVE_TEXT].AddComponent<Text>();
			return icon.gameObject;
		});
		Host.RegisterPrefab("Prefab/BPWin", () => {
			BPWin w = Ui<BPWin>("BPWin", null);
			w.bpWinObj = Kids(w.transform, "BP", BPWin.BPWIN_MAX);
			w.bpWinBaseObj = Kids(w.transform, "Base", 5);
			w.bpWinTimerObj = new GameObject[] { Ui("Timer", w.transform), Ui("TimerText", w.transform, typeof(Text)) };
			w.bpWinRecoveryObj = Ui("Recovery", w.transform);
			return w.gameObject;
		});
		TutorialPrefabs();
		foreach (string effect in new[] { "eff_dust", "eff_bad_tired", "eff_good_onpu" }) {
			Host.RegisterPrefab("Prefab/" + effect, () => Ui(effect, null, typeof(ParticleSystem), typeof(ParticleSystemRenderer)));
		}
		Host.RegisterPrefab("Prefab/Tower", () => Ui("Tower", null, typeof(Image), typeof(Tower)));
	}

	static RectTransform Rt(string name, Transform parent)
	{
		return Ui(name, parent).GetComponent<RectTransform>();
	}

	// A tap (press, one frame, release) at a point of the canvas, through the camera at its origin.
	internal static void Tap(Vector3 world)
	{
		Input.SetMousePosition(world + new Vector3(Screen.width / 2f, Screen.height / 2f));
		Input.SetMouseButton(0, true);
		Host.RunFrame();
		Input.SetMouseButton(0, false);
		Host.RunFrame();
	}

	// Whether the user's client made the call (the server's request log).
	static bool Sent(User u, string api)
	{
		string id;
		lock (TestEnv.Server) {
			return TestEnv.Server.Requests.Any(r => r["api"] == api && r.TryGetValue("user_id", out id) && id == u.Id.ToString());
		}
	}
}
