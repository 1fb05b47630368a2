using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The jobs of the main scene ("home": SceneMain with the tower and the mines) against the server stand-in.
/// </summary>
public class MainSceneTests : IDisposable
{
	static SceneMain main;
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

	// 1. The build button held (its pointer-down handler) charges the panel from the material; the
	// full gauge builds the floor (on island 1 each costs 1000) and sends the cost to the server.
	[Fact]
	public void HoldingBuildButtonBuildsFloorAndServerChargesItsCost()
	{
		GameServer.User u = StartHome(s => { s.Entry["game_material_"] = "1500"; s.Entry["tower_num"] = 1; });
		TowerBuildPanel panel = main.tower_build_panel;

		panel.button_down();
		Assert.True(Host.RunUntil(() => TowerManager.Instance.GetState() != TowerManager.State.NONE, 60));
		panel.button_up();
		Assert.True(Host.RunUntil(() => (int)u.Entry["tower_num"] == 2, 300));
		Assert.Equal("500", (string)u.Entry["game_material_"]);
		Assert.True(Host.RunUntil(() => TowerManager.Instance.GetState() == TowerManager.State.NONE, 600));
		Assert.Equal(2, UserParameter.Instance.GetEntry().tower_num);
		Assert.Equal(500, UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()));
	}

	// 1. Short of the floor's cost, the held button leaves the panel waiting: nothing is built or sent.
	[Fact]
	public void BuildButtonShortOfMaterialLeavesPanelUncharged()
	{
		GameServer.User u = StartHome(s => s.Entry["game_material_"] = "999");
		main.tower_build_panel.button_down();
		Host.RunFrames(60);
		Assert.False(main.tower_build_panel.IsCharge());
		Assert.Equal(TowerBuildPanel.Mode.NEXT_FLOOR, main.tower_build_panel.GetMode());
		Assert.Equal(TowerManager.State.NONE, TowerManager.Instance.GetState());
		Assert.False(Sent(u, "SetPlayerAndEntry"));
	}

	// 2. A worker digs a mine and a material drops; a tap on it collects it into
	// UserParameter.addMaterial, and leaving for home sends that to the server.
	[Fact]
	public void DugMaterialTappedIsCollectedAndSentOnLeaving()
	{
		// A quick walker (move_offset), so that the walk to a mine is short.
		GameServer.User u = StartHome(s => Hire(s, 1)["move_offset"] = 200);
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

	// 2. Back from a pause of three and a half minutes with an auto collector in the team, the
	// scene asks the server's time, offers the collected material in a popup and grants it on OK.
	[Fact]
	public void ResumeAfterPauseGrantsOfflineCollectorsMaterial()
	{
		// The host sends the pause as the engine does; the time saved at the pause is moved back by
		// the time away.
		StartHome(s => Hire(s, 27));
		MethodInfo pause = typeof(SceneMain).GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.NonPublic);
		pause.Invoke(main, new object[] { true });
		SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
		sp.FinalTime = sp.FinalTime.AddSeconds(-210);
		UserParameter.Instance.SetSuspendParameter(sp);
		pause.Invoke(main, new object[] { false });

		PopupWindow popup = main.PopupObj[0].GetComponent<PopupWindow>();
		Assert.True(Host.RunUntil(() => Field<object>(main, "state").ToString() == "GET_MATERIAL_WAIT", 100));
		Assert.Equal("『毎日こつこつ俺タワー』を離れている間に3個の資材を取得しました", popup.popupText[0].text);
		int seconds = Field<int>(main, "passTime");
		Host.RunFrames(12);
		popup.popupObj[PopupWindow.EXEC_BUTTON].GetComponent<Button>().onClick.Invoke();
		Assert.True(Host.RunUntil(() => Field<object>(main, "state").ToString() == "NONE", 30));
		Assert.Equal(seconds * 10, UserParameter.Instance.GetEntry().game_material);
	}

	// 3. A tired worker's balloon drink button: one drink fewer at the server, the worker full again.
	[Fact]
	public void TiredWorkersDrinkButtonUsesADrinkAndRefillsHim()
	{
		GameServer.User u = StartHome(s => { Hire(s, 1)["hp"] = 5; Give(1, 1, 2); });
		Transform drink = null;
		Assert.True(Host.RunUntil(() => (drink = main.temotte_obj.transform.Find("Servent_001/balloon/DrinkButton")) != null
			&& drink.gameObject.activeInHierarchy, 100));
		ServentChara sc = drink.parent.parent.GetComponent<ServentChara>();

		drink.GetComponent<Button>().onClick.Invoke();
		Assert.True(Host.RunUntil(() => u.ItemNum(1) == 1, 60));
		Host.RunFrame();
		Assert.Equal(1, UserParameter.Instance.GetItemId(1).item_num);
		Assert.Equal(100, sc.GetUsrPlayer().hp);
		Assert.Equal(100, UserParameter.Instance.GetPlayerFromCharacterID(1).hp);
		Assert.False(drink.gameObject.activeInHierarchy);
	}

	// 3. The formation card of a tired worker: its recovery button fills him locally; its drink
	// button, confirmed, uses a drink at the server and fills him again.
	[Fact]
	public void FormationCardRecoversFreeAndWithADrink()
	{
		GameServer.User u = Boot(s => { Hire(s, 1)["hp"] = 5; Give(1, 1, 1); });
		DataBase.UsrPlayer p = UserParameter.Instance.GetPlayerFromCharacterID(1);
		FormationWin card = Card();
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
		Assert.True(Host.RunUntil(() => card.GetStatus() == FormationWin.State.NONE && u.ItemNum(1) == 0, 60));
		Assert.Equal(100, p.hp);
		Assert.Equal(0, UserParameter.Instance.GetItemId(1).item_num);
	}

	// A formation card as the unit menu holds it: its parts, the recovery count under the drink
	// part, and the two recovery buttons wired as the prefab wires them.
	static FormationWin Card()
	{
		Transform canvas = UI("Canvas", null, typeof(Canvas)).transform;
		FormationWin w = UI("Formation", canvas, typeof(FormationWin)).GetComponent<FormationWin>();
		w.rootCanvas = canvas.GetComponent<Canvas>();
		w.content_obj = UI("Content", w.transform);
		w.root_obj = UI("Root", canvas);
		w.mask_obj = UI("Mask", canvas);
		w.frameObj = new GameObject[] { UI("Frame", w.transform), UI("Frame2", w.transform) };
		w.partsObj = new GameObject[] { UI("Chara", w.transform, typeof(Image)), UI("LU", w.transform), UI("RD", w.transform),
			UI("TemoNum", w.transform), UI("Recovery", w.transform), UI("Recovery2", w.transform, typeof(RecoveryButton)) };
		RecoveryButton rb = w.partsObj[5].GetComponent<RecoveryButton>();
		rb.partObj = new GameObject[] { UI("Part0", rb.transform), UI("Part1", rb.transform), UI("Part2", rb.transform) };
		w.button = new Button[] { UI("RecoveryButton", w.transform, typeof(Button)).GetComponent<Button>(),
			UI("DrinkButton", w.partsObj[5].transform, typeof(Button)).GetComponent<Button>() };
		w.button[0].onClick.AddListener(w.OnRecoveryButtonClick);
		w.button[1].onClick.AddListener(w.OnRecovery2ButtonClick);
		return w;
	}

	// 4. The silver crane: one draw on its bar's handle costs 100 material at the server, and the
	// drawn worker is shown and joins UserParameter's players and collection.
	[Fact]
	public void CraneDrawOneWorkerForMaterial()
	{
		GameServer.User u = StartHome(s => s.Entry["game_material_"] = "150");
		Draw(null);
		Assert.Equal("50", (string)u.Entry["game_material_"]);
		Assert.Equal(50, UserParameter.Instance.getMaterial(UserParameter.Instance.GetEntry()));
		int drawn = (int)u.Players.Single()["character_id"];
		Assert.Equal(drawn, UserParameter.Instance.GetPlayerAll().Single().character_id);
		Assert.Contains(UserParameter.Instance.GetCollectionAll(), c => c.item_id == drawn);
	}

	// 4. Ten draws show ten results, all of them in UserParameter's players.
	[Fact]
	public void CraneTenDrawsGiveTen()
	{
		GameServer.User u = StartHome(s => s.Entry["game_material_"] = "1000");
		Assert.Equal(10, Draw(bar => bar.ButtonObj[6].GetComponent<Button>().onClick.Invoke()));
		Assert.Equal("0", (string)u.Entry["game_material_"]);
		Assert.Equal(u.Players.Select(p => (int)p["character_id"]).OrderBy(i => i),
			UserParameter.Instance.GetPlayerAll().Select(p => p.character_id).OrderBy(i => i));
	}

	// 4. A player short of a draw's cost gets the notice, and nothing is drawn.
	[Fact]
	public void CraneWithoutEnoughMaterialShowsNoticeOnly()
	{
		GameServer.User u = StartHome(s => s.Entry["game_material_"] = "99");
		CraneObject crane = main.crane_normal.GetComponent<CraneObject>();
		crane.onButton();
		Assert.NotNull(main.gachaBarRootObj.GetComponentInChildren<GachaNotice>());
		Assert.Null(main.gachaBarRootObj.GetComponentInChildren<gachaBar>());
		Assert.True(Host.RunUntil(() => !crane.IsControl(), 100));
		Assert.Null(main.gachaBarRootObj.GetComponentInChildren<GachaNotice>());
		Assert.False(Sent(u, "ExecuteAndRegisterGacha"));
		Assert.Empty(u.Players);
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

	// 5. With a ticket, the roulette button opens the wheel; a spin draws the roulette gacha at
	// the server, which takes a ticket and gives the prize that the wheel then shows.
	[Fact]
	public void RouletteSpinUsesTicketAndGivesPrize()
	{
		GameServer.User u = StartHome(s => Give(1, 2, 1));
		main.HeadderObj[3].GetComponent<Button>().onClick.Invoke();
		RouletteWin win = null;
		Assert.True(Host.RunUntil(() => (win = main.rootObj.GetComponentInChildren<RouletteWin>()) != null, 60));
		Host.RunFrames(12);
		JObject before = (JObject)u.Entry.DeepClone();

		win.partsObj[3].GetComponent<Button>().onClick.Invoke();
		PopupWindow popup = null;
		Assert.True(Host.RunUntil(() => (popup = main.rootObj.GetComponentsInChildren<PopupWindow>().FirstOrDefault(w => w != main.PopupObj[0].GetComponent<PopupWindow>())) != null, 200));
		DataBase.MstGachaItem prize = Field<DataBase.MstGachaItem>(win, "mstGachaItem");
		Assert.EndsWith("\n" + prize.gacha_output_num + "個を入手しました", popup.popupText[0].text);
		// The user had no item but the ticket, which the spin took.
		int got = prize.item_type == 1 ? u.ItemNum(prize.item_id)
			: (int)double.Parse((string)u.Entry[Amounts[prize.item_type]]) - (int)double.Parse((string)before[Amounts[prize.item_type]]);
		Assert.Equal(prize.gacha_output_num, got);
		Assert.Equal(prize.item_type == 1 && prize.item_id == 2 ? 1 : 0, u.ItemNum(2));
		Assert.Equal(u.ItemNum(2), UserParameter.Instance.GetItemId(2).item_num);
	}

	// Where the server keeps each kind of prize (Define.ITEM_TYPE_*) other than items.
	static readonly System.Collections.Generic.Dictionary<int, string> Amounts = new System.Collections.Generic.Dictionary<int, string> {
		{ 14, "game_jewel" }, { 15, "game_material_" }, { 16, "game_orb" } };

	// 6. The header's jewel button opens the shop; a pack's buy button, confirmed, goes to billing.
	// As billing answers by default (not paid) nothing is bought and the shop is back; paid, the
	// server adds the pack's jewels.
	[Fact]
	public void JewelShopBuysPackOnlyWhenPaid()
	{
		GameServer.User u = StartHome(s => { });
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
		Assert.True(Host.RunUntil(() => Field<object>(main, "state2").ToString() == "JEWEL_SHOP_SITE_WAIT", 30));
		Assert.True(Host.RunUntil(() => Field<object>(main, "state2").ToString() == "JEWEL_SHOP_IN_WAIT", 100));
		Assert.True(main.shopGameObject[1].activeSelf);
	}

	// 7. The header's config button opens the settings; each switch changes UserParameter's option
	// and SoundManager's volume at once, and closing sends the changed options.
	[Fact]
	public void ConfigSwitchesApplyAtOnceAndAreSavedOnClosing()
	{
		GameServer.User u = StartHome(s => { });
		main.HeadderObj[0].GetComponent<Button>().onClick.Invoke();
		ConfigWin win = null;
		Assert.True(Host.RunUntil(() => (win = main.configRootObj.GetComponentInChildren<ConfigWin>()) != null, 5));
		Host.RunFrames(12);
		DataBase.UsrOption option = UserParameter.Instance.GetOption();

		Press(win, ConfigWin.CONFIGOBJ_SWITCH_SOUND);
		Assert.Equal(0, option.bgm_volume);
		Assert.Equal(0f, SoundManager.Instance.bgmGlobalVolume);
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_SE);
		Assert.Equal(0, option.se_volume);
		Assert.Equal(0f, SoundManager.Instance.seGlobalVolume);
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_VOICE);
		Assert.Equal(0, option.voice_volume);
		Assert.Equal(0f, SoundManager.Instance.voiceGlobalVolume);
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_PUSH);
		Assert.Equal(1, option.scroll_button);

		Press(win, ConfigWin.CONFIGOBJ_BACK_BUTTON);
		Assert.True(Host.RunUntil(() => win == null, 60));
		Assert.Equal(0, (int)u.Option["bgm_volume"]);
		Assert.Equal(0, (int)u.Option["se_volume"]);
		Assert.Equal(1, (int)u.Option["scroll_button"]);
		Assert.Equal(100, (int)u.Option["voice_volume"]);
	}

	// 7. Only the voice switch changed: the window closes without a SetOption.
	[Fact]
	public void ConfigClosingWithOnlyVoiceChangedSendsNothing()
	{
		GameServer.User u = StartHome(s => { });
		main.HeadderObj[0].GetComponent<Button>().onClick.Invoke();
		Host.RunFrames(12);
		ConfigWin win = main.configRootObj.GetComponentInChildren<ConfigWin>();
		Press(win, ConfigWin.CONFIGOBJ_SWITCH_VOICE);
		Press(win, ConfigWin.CONFIGOBJ_BACK_BUTTON);
		Assert.True(Host.RunUntil(() => win == null, 60));
		Assert.False(Sent(u, "SetOption"));
	}

	static void Press(ConfigWin win, int part)
	{
		win.configObj[part].GetComponent<Button>().onClick.Invoke();
	}

	// --- the host's part ---------------------------------------------------------------------

	// Boot, then "home" loaded over the resident scene (made active as SceneBase makes a scene it
	// loads), waiting in SceneMain's NONE state with the fade in done.
	static GameServer.User StartHome(Action<GameServer.User> setup)
	{
		GameServer.User u = Boot(setup);
		SceneManager.LoadSceneAsync("home", LoadSceneMode.Additive);
		Host.RunFrame();
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("home"));
		Assert.True(Host.RunUntil(() => SceneMain.GetInstance() == main && Fade.IsInEnd(), 100));
		return u;
	}

	// The resident scene, a user made through the game's path (setup edits its records at the
	// server) loaded into UserParameter, and the master data.
	static GameServer.User Boot(Action<GameServer.User> setup)
	{
		TestEnv.Begin();
		Scenes.RegisterAll();
		Host.RegisterScene("home", BuildHome);
		RegisterPrefabs();
		SceneManager.LoadSceneAsync("modules", LoadSceneMode.Single);
		Assert.True(Host.RunUntil(() => Module.IsLoaded(), 10));
		// The resident CommonObject's marks (art that the modules scene file holds).
		CommonObject c = CommonObject.Instance;
		c.temoMarkSprite = c.AttrMarkSprite = Define.attrNameTbl.Select(a => Resources.Load<Sprite>("images/Common/attr_" + a)).ToArray();
		c.RareMarkSprite = Define.rareNameTbl.Select(r => Resources.Load<Sprite>("images/Common/rare_" + r)).ToArray();

		string created = null;
		SE.NetClient.ServerControl.Instance.CreateUserID("Taro", string.Empty, text => created = text);
		Assert.True(Host.RunUntil(() => created != null, 100));
		GameServer.User u = TestEnv.Server.Users[SE.Utility.Json.Deserialize<DataBase.DB_Result>(created).uid];
		// Past the tutorial and its one-time hints.
		u.Entry["tutorial_id"] = 99;
		u.Entry["tutorial_flag_list"] = "11111111111";
		SaveDataUser su = new SaveDataUser();
		su.userId = u.Id;
		UserParameter.Instance.UserData = su;
		setup(u);
		bool loaded = false;
		SE.NetClient.ServerControl.Instance.GetUserInfo(new int[] { u.Id }, 0u, string.Empty, text => {
			UserParameter.Instance.SetUserParameter(text);
			loaded = true;
		});
		Parameter.Instance.LoadMaster();
		Assert.True(Host.RunUntil(() => loaded && Parameter.Instance.IsLoadEnd(), 300));
		return u;
	}

	// Items given through the game's GetItem call (type as Define.ITEM_TYPE_*: 1 item, 2 character).
	static void Give(int type, int id, int num)
	{
		bool done = false;
		SE.NetClient.ServerControl.Instance.GetItem(0, 0, 1, new System.Collections.Generic.Dictionary<string, string> {
			{ "it_tp1", type.ToString() }, { "it_id1", id.ToString() }, { "it_nm1", num.ToString() } }, null, text => done = true);
		Assert.True(Host.RunUntil(() => done, 100));
	}

	// A character given to the user and put in the first team's first slot.
	static JObject Hire(GameServer.User u, int characterId)
	{
		Give(2, characterId, 1);
		JObject p = u.Players.Last();
		u.Formations[0]["player_id_1"] = p["player_id"];
		return p;
	}

	// What the main scene holds: the script with the objects its fields name, under one canvas.
	static void BuildHome()
	{
		Transform canvas = UI("Canvas", null, typeof(Canvas)).transform;
		SceneMain m = main = new GameObject("script").AddComponent<SceneMain>();
		new GameObject("EventSystem");
		m.cam = new GameObject("Camera").AddComponent<Camera>();
		m.main_canvas = canvas.GetComponent<Canvas>();
		m.ui_canvas = m.main_canvas;
		m.scroll_rect_obj = UI("Scroll", canvas, typeof(ScrollRect)).GetComponent<ScrollRect>();
		m.scroll_bg_obj = UI("Content", m.scroll_rect_obj.transform);
		Transform bg = m.scroll_bg_obj.transform;
		m.effect_add_canvases = new Canvas[5];
		for (int i = 0; i < 5; i++) {
			m.effect_add_canvases[i] = UI("EffectCanvas" + i, canvas, typeof(Canvas)).GetComponent<Canvas>();
			UI("EffectsPanel", m.effect_add_canvases[i].transform);
		}
		m.BackGroundSprite = new Sprite[] { null };
		m.ground_obj = UI("Ground", bg, typeof(Image));
		m.tower_rt = Rt("Tower", bg);
		m.tower_build_panel = BuildPanel(bg);
		m.island_parent_rt = Rt("IslandParent", bg);
		m.tower_add_panel_rt = Rt("TowerAdd", bg);
		m.tower_leave_rt = UI("TowerLeave", canvas, typeof(FontManager)).GetComponent<RectTransform>();
		m.tower_leave_rt.GetComponent<FontManager>().content_obj = m.tower_leave_rt.gameObject;
		m.tower_clear_grats = UI("ClearGrats", canvas);
		m.temo_hasigo_rt = Rt("TemoHasigo", Rt("Window", bg));
		m.hasigo_obj = Rt("Hasigo", bg);
		m.mine_rt = Rt("Mine", bg);
		m.mine_icon_rt = Rt("MineIcon", bg);
		m.material_obj = UI("Material", bg);
		m.temotte_obj = UI("Temotte", bg);
		m.office_rt = Rt("Office", bg);
		m.collect_obj = UI("Collect", canvas);
		m.pilon_obj = UI("Pilon", bg);
		m.finger_ball = UI("FingerBall", canvas, typeof(Image));
		m.boost_img = UI("Boost", canvas, typeof(Image), typeof(FontManager)).GetComponent<Image>();
		m.boost_img.GetComponent<FontManager>().content_obj = m.boost_img.gameObject;
		m.rootObj = UI("Root", canvas);
		UI("RouletteParent", m.rootObj.transform);
		m.gachaBarRootObj = UI("GachaBar", canvas);
		m.gachaExecRootObj = UI("GachaExec", canvas);
		m.crane_normal = Crane("CraneNormal", bg);
		m.crane_rare = Crane("CraneRare", bg);
		HeaderPanel hp = UI("Header", canvas, typeof(Image), typeof(HeaderPanel)).GetComponent<HeaderPanel>();
		hp.orb_text_obj = UI("Orb", hp.transform);
		hp.jewel_text_obj = UI("Jewel", hp.transform);
		hp.jewel_panel = UI("JewelPanel", hp.transform, typeof(Image), typeof(Button));
		hp.jewel_panel.GetComponent<Button>().onClick.AddListener(m.jewelShopButton);
		m.hp_mod = hp;
		UnitMenuPanel ump = UI("UnitMenu", canvas, typeof(UnitMenuPanel)).GetComponent<UnitMenuPanel>();
		ump.material_text_obj = UI("MaterialText", ump.transform);
		m.ump_mod = ump;
		m.UnitMenuObj = new GameObject[] { UI("UnitMenu0", canvas), UI("UnitMenu1", canvas), UI("UnitMenu2", canvas, typeof(Image)) };
		m.HeadderObj = new GameObject[] {
			UI("ConfigButton", canvas, typeof(Image), typeof(Button), typeof(ConfigButton)), UI("Head1", canvas),
			UI("AdButton", canvas, typeof(Image), typeof(Button), typeof(RouletteButton)),
			UI("RouletteButton", canvas, typeof(Image), typeof(Button), typeof(RouletteButton)) };
		m.HeadderObj[3].GetComponent<Button>().onClick.AddListener(m.RouletteButton);
		m.MenuObj = new GameObject[] { UI("Menu0", canvas) };
		m.HeadderObj[2].GetComponent<RouletteButton>().menuObj = m.HeadderObj[3].GetComponent<RouletteButton>().menuObj = m.MenuObj[0];
		m.PopupObj = new GameObject[] { Popup(canvas).gameObject };
		m.shopGameObject = new GameObject[] { null, JewelShop(canvas) };
		m.configRootObj = UI("ConfigRoot", canvas);
		m.configMask = UI("ConfigMask", canvas);
		m.HeadderObj[0].GetComponent<Button>().onClick.AddListener(m.configButton);
		m.scrollButtonObj = new GameObject[] { ScrollButton("ScrollL", canvas, true), ScrollButton("ScrollR", canvas, false) };
	}

	// The jewel shop, closed: the packs' "Content" and the "BackButton".
	static GameObject JewelShop(Transform parent)
	{
		GameObject o = UI("JewelShop", parent, typeof(JewelShop));
		UI("Content", o.transform);
		UI("BackButton", o.transform, typeof(Button));
		o.SetActive(false);
		return o;
	}

	static GameObject Crane(string name, Transform parent)
	{
		GameObject o = UI(name, parent, typeof(Image), typeof(CraneObject));
		o.GetComponent<CraneObject>().fadeMask = UI("FadeMask", o.transform);
		o.GetComponent<CraneObject>().fadeObj = UI("Fade", o.transform);
		return o;
	}

	static TowerBuildPanel BuildPanel(Transform parent)
	{
		TowerBuildPanel p = UI("BuildPanel", parent, typeof(TowerBuildPanel)).GetComponent<TowerBuildPanel>();
		p.rt = p.GetComponent<RectTransform>();
		p.next_rt = Rt("Next", p.transform);
		p.build_rt = Rt("Build", p.transform);
		p.fm = Font("Number", p.next_rt);
		p.number_fm = Font("NextNumber", p.build_rt);
		p.gage = Rt("Gage", p.build_rt);
		p.button = UI("Button", p.build_rt, typeof(Image), typeof(Button)).GetComponent<Button>();
		return p;
	}

	// The popup window: its 15 parts (the frame first) and two texts, its buttons wired as the
	// prefab wires them (the OK and exec buttons answer 1, the back buttons 0).
	static PopupWindow Popup(Transform parent)
	{
		PopupWindow w = UI("PopUpWins", parent, typeof(PopupWindow)).GetComponent<PopupWindow>();
		w.popupObj = Enumerable.Range(0, PopupWindow.POPUP_OBJ_MAX).Select(i => UI("Part" + i, w.transform, typeof(Image), typeof(Button))).ToArray();
		w.popupText = new Text[] { UI("Text", w.transform, typeof(Text)).GetComponent<Text>(), UI("Text2", w.transform, typeof(Text)).GetComponent<Text>() };
		w.popupObj[PopupWindow.OK_BUTTON].GetComponent<Button>().onClick.AddListener(w.OnBackButtonClick);
		w.popupObj[PopupWindow.EXEC_BUTTON].GetComponent<Button>().onClick.AddListener(w.OnBackButtonExec);
		w.popupObj[PopupWindow.OK_BUTTONL].GetComponent<Button>().onClick.AddListener(w.OnBackButtonExec);
		w.popupObj[PopupWindow.BACK_BUTTON].GetComponent<Button>().onClick.AddListener(w.OnBackButton2Click);
		w.popupObj[PopupWindow.BACK_BUTTONR].GetComponent<Button>().onClick.AddListener(w.OnBackButton2Click);
		return w;
	}

	static GameObject ScrollButton(string name, Transform parent, bool left)
	{
		GameObject o = UI(name, parent, typeof(Image), typeof(scrollMenu));
		scrollMenu s = o.GetComponent<scrollMenu>();
		s.scrollLeft = left;
		s.pointObj = new GameObject[] { UI("P0", o.transform), UI("P1", o.transform), UI("P2", o.transform) };
		return o;
	}

	static FontManager Font(string name, Transform parent)
	{
		GameObject o = UI(name, parent);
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
		Host.RegisterPrefab("Prefab/FontText", () => Font("FontText", null).gameObject);
		Host.RegisterPrefab("Prefab/FontNum32x64", () => UI("FontNum", null, typeof(Image)));
		Host.RegisterPrefab("Prefab/Mine", () => {
			GameObject o = UI("Mine", null, typeof(Image), typeof(Mask), typeof(MineObject));
			UI("Mine", o.transform, typeof(Image));
			return o;
		});
		Host.RegisterPrefab("Prefab/Temotte", () => {
			GameObject o = UI("Temotte", null, typeof(Image), typeof(Animator));
			o.GetComponent<Image>().sprite = Resources.Load<Sprite>("images/Temotte/temotte");
			return o;
		});
		Host.RegisterPrefab("Prefab/ServentBalloon", () => {
			GameObject o = UI("Balloon", null, typeof(Image), typeof(Button));
			Font(o, o);
			UI("Timer", o.transform);
			UI("DrinkOff", o.transform);
			GameObject drink = UI("DrinkButton", o.transform, typeof(Button));
			Font(drink, UI("have_num", drink.transform));
			GameObject ad = UI("ADButton", o.transform, typeof(Button));
			Font(ad, UI("temotte_num", ad.transform));
			return o;
		});
		Host.RegisterPrefab("Prefab/Material", () => UI("Material", null, typeof(Image), typeof(MaterialObject)));
		Host.RegisterPrefab("Prefab/PopUpWins", () => Popup(null).gameObject);
		Host.RegisterPrefab("Prefab/TemotteIcon", () => UI("TemotteIcon", null, typeof(Image)));
		Host.RegisterPrefab("Prefab/ServentIcon", () => {
			GameObject o = UI("ServentIcon", null, typeof(Image), typeof(ServentContent));
			o.GetComponent<ServentContent>().statusObj = new GameObject[] { UI("Tired", o.transform), UI("Match", o.transform) };
			return o;
		});
		Host.RegisterPrefab("Prefab/GachaBar", () => {
			// The handle first; [6] the ten-draw button.
			gachaBar b = UI("GachaBar", null, typeof(Image), typeof(gachaBar)).GetComponent<gachaBar>();
			b.ButtonObj = Enumerable.Range(0, 8).Select(i => UI("Button" + i, b.transform, typeof(Image), typeof(Button))).ToArray();
			b.ButtonObj[6].GetComponent<Button>().onClick.AddListener(b.onBtn10Button);
			b.textObj = UI("Cost", b.transform);
			return b.gameObject;
		});
		Host.RegisterPrefab("Prefab/GachaNotice", () => {
			GachaNotice n = UI("GachaNotice", null, typeof(GachaNotice)).GetComponent<GachaNotice>();
			n.subObj = new GameObject[] { UI("Window", n.transform), UI("Material", n.transform), UI("Jewel", n.transform) };
			return n.gameObject;
		});
		Host.RegisterPrefab("Prefab/GetWindow", () => {
			GetWindow w = UI("GetWindow", null, typeof(GetWindow)).GetComponent<GetWindow>();
			w.img = UI("Image", w.transform, typeof(Image)).GetComponent<Image>();
			w.name_text = UI("Name", w.transform, typeof(Text)).GetComponent<Text>();
			w.msgText = UI("Message", w.transform, typeof(Text)).GetComponent<Text>();
			w.button = UI("Button", w.transform, typeof(Button)).GetComponent<Button>();
			w.newObj = UI("New", w.transform);
			w.subObj = Enumerable.Range(0, 11).Select(i => UI("Sub" + i, w.transform, typeof(Image))).ToArray();
			for (int i = 6; i < 10; i++) w.subObj[i].AddComponent<GachaStar>();
			w.namePlateObj = UI("NamePlate", w.transform, typeof(NamePlate)).GetComponent<NamePlate>();
			w.namePlateObj.textObject = Enumerable.Range(0, 3).Select(i => UI("Text" + i, w.namePlateObj.transform, typeof(Text)).GetComponent<Text>()).ToArray();
			w.namePlateObj.textGameObj = w.namePlateObj.textObject.Select(t => t.gameObject).ToArray();
			w.namePlateObj.subObject = new GameObject[] { UI("Rare", w.namePlateObj.transform, typeof(Image)), UI("Attr", w.namePlateObj.transform, typeof(Image)) };
			return w.gameObject;
		});
		Host.RegisterPrefab("Prefab/RouletteWin", () => {
			// The root, wheel, needle, spin button (and its pressed look), ticket count and back button.
			RouletteWin w = UI("RouletteWin", null, typeof(RouletteWin)).GetComponent<RouletteWin>();
			w.partsObj = Enumerable.Range(0, 7).Select(i => UI("Part" + i, w.transform, typeof(Image), typeof(Button))).ToArray();
			w.partsObj[3].GetComponent<Button>().onClick.AddListener(w.onExecButtonClick);
			w.partsObj[6].GetComponent<Button>().onClick.AddListener(w.onBackButtonClick);
			return w.gameObject;
		});
		Host.RegisterPrefab("Prefab/ShopItemIcon", () => {
			// Name and price texts; icon image [1] and buy button [2].
			ShopItemIcon i = UI("ShopItemIcon", null, typeof(Button), typeof(ShopItemIcon)).GetComponent<ShopItemIcon>();
			i.textObj = new Text[] { UI("Name", i.transform, typeof(Text)).GetComponent<Text>(), UI("Price", i.transform, typeof(Text)).GetComponent<Text>() };
			i.otherObj = new GameObject[] { UI("Frame", i.transform), UI("Icon", i.transform, typeof(Image)), UI("Buy", i.transform, typeof(Button)) };
			return i.gameObject;
		});
		Host.RegisterPrefab("Prefab/ConfigWin", () => {
			// The window [0], its buttons and switches, wired as the prefab wires them.
			ConfigWin w = UI("ConfigWin", null, typeof(ConfigWin)).GetComponent<ConfigWin>();
			w.configObj = Enumerable.Range(0, ConfigWin.CONFIGOBJ_MAX).Select(i => UI("Part" + i, w.transform, typeof(Button))).ToArray();
			w.configObj[ConfigWin.CONFIGOBJ_BACK_BUTTON].GetComponent<Button>().onClick.AddListener(w.OnBackButtonClick);
			w.configObj[ConfigWin.CONFIGOBJ_SWITCH_SOUND].GetComponent<Button>().onClick.AddListener(w.OnSoundOnButtonClick);
			w.configObj[ConfigWin.CONFIGOBJ_SWITCH_SE].GetComponent<Button>().onClick.AddListener(w.OnSeOnButtonClick);
			w.configObj[ConfigWin.CONFIGOBJ_SWITCH_PUSH].GetComponent<Button>().onClick.AddListener(w.OnPushOnButtonClick);
			w.configObj[ConfigWin.CONFIGOBJ_SWITCH_VOICE].GetComponent<Button>().onClick.AddListener(w.OnVoiceOnButtonClick);
			return w.gameObject;
		});
		foreach (string effect in new[] { "eff_dust", "eff_bad_tired", "eff_good_onpu" }) {
			Host.RegisterPrefab("Prefab/" + effect, () => UI(effect, null, typeof(ParticleSystem), typeof(ParticleSystemRenderer)));
		}
		Host.RegisterPrefab("Prefab/Tower", () => UI("Tower", null, typeof(Image), typeof(Tower)));
	}

	static GameObject UI(string name, Transform parent, params Type[] components)
	{
		GameObject o = new GameObject(name, new Type[] { typeof(RectTransform) }.Concat(components).ToArray());
		if (parent != null) o.transform.SetParent(parent, false);
		return o;
	}

	static RectTransform Rt(string name, Transform parent)
	{
		return UI(name, parent).GetComponent<RectTransform>();
	}

	static T Field<T>(object obj, string name)
	{
		return (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
	}

	// A tap (press, one frame, release) at a point of the canvas, through the camera at its origin.
	static void Tap(Vector3 world)
	{
		Input.SetMousePosition(world + new Vector3(Screen.width / 2f, Screen.height / 2f));
		Input.SetMouseButton(0, true);
		Host.RunFrame();
		Input.SetMouseButton(0, false);
		Host.RunFrame();
	}

	// Whether the user's client made the call (the server's request log).
	static bool Sent(GameServer.User u, string api)
	{
		string id;
		lock (TestEnv.Server) {
			return TestEnv.Server.Requests.Any(r => r["api"] == api && r.TryGetValue("user_id", out id) && id == u.Id.ToString());
		}
	}
}
