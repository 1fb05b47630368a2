using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestEnv;

// The defence battle (SceneDefence) and the small scenes (opening, configure, settings), each from
// its entry through the game's own classes against the server stand-in.
public class DefenceTests
{
	// --- the small scenes ------------------------------------------------------------------------

	// The opening scrolls its picture strip and fades its illustrations in turn, then starts the
	// episode; the skip button starts it at once.
	[Fact]
	public void OpeningScrollsItsPicturesThenStartsEpisodeOrAtOnceOnSkip()
	{
		TestEnv.Begin();
		Scenes.RegisterAll();
		SceneOpening op = null;
		Host.RegisterScene("opening", () => {
			op = Scenes.Script<SceneOpening>(out _);
			op.rt_img = Rt(Ui("Strip", null));
			op.image = Ui<Image>("Picture", null);
			op.appear_sp = new Sprite[] { Resources.Load<Sprite>("images/Opening/op01"), Resources.Load<Sprite>("images/Opening/op02") };
			op.appear_value = new int[] { 0, 1500 };
			op.appear_wait = new int[] { 60, 60 };
		});
		SceneManager.LoadSceneAsync("opening", LoadSceneMode.Single);
		Host.RunFrame();
		Assert.True(Host.RunUntil(() => op.image.sprite == op.appear_sp[1], 2000));
		Assert.True(op.rt_img.anchoredPosition.y > 1500);
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "episode", 1500));
		Assert.Equal(3408f, op.rt_img.anchoredPosition.y, 1);

		SceneManager.LoadSceneAsync("opening", LoadSceneMode.Single);
		Host.RunFrame();
		Assert.True(Host.RunUntil(() => (bool)Get(op, "isCreated") && op.image.color.a > 0, 100));
		op.SkipButton();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "episode", 60));
	}

	// The configure scene switches SE and BGM off and on in the saved option and the sound
	// manager, and its back button returns to the main scene.
	[Fact]
	public void ConfigureTogglesSeAndBgmThenReturnsToMain()
	{
		TestEnv.Begin();
		Scenes.RegisterAll();
		SceneConfigure conf = null;
		Host.RegisterScene("configure", () => conf = Scenes.Script<SceneConfigure>(out _));
		SceneManager.LoadSceneAsync("configure", LoadSceneMode.Single);
		Host.RunFrame();
		Assert.True(Host.RunUntil(() => (bool)Get(conf, "isCreated") && Fade.IsInEnd(), 100));
		// The user's saved option: both on.
		UserParameter.Instance.SetOption(new DataBase.UsrOption { se_volume = 100, bgm_volume = 100 });

		conf.SEButtonClick();
		conf.BGMButtonClick();
		Assert.Equal(0, UserParameter.Instance.GetOption().se_volume);
		Assert.Equal(0, UserParameter.Instance.GetOption().bgm_volume);
		Assert.Equal(0f, SoundManager.Instance.seGlobalVolume);
		Assert.Equal(0f, SoundManager.Instance.bgmGlobalVolume);
		conf.SEButtonClick();
		Assert.Equal(100, UserParameter.Instance.GetOption().se_volume);
		Assert.Equal(1f, SoundManager.Instance.seGlobalVolume);

		conf.BackButtonClick();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "main", 60));
	}

	// The settings scene opens the name entry once the fade ends; OK takes the typed name.
	[Fact]
	public void SettingsOpensInputNameAndEndsWithTheName()
	{
		TestEnv.Begin();
		Scenes.RegisterAll();
		SceneSettings settings = null;
		InputName input = null;
		Host.RegisterScene("settings", () => {
			settings = Scenes.Script<SceneSettings>(out _);
			settings.inputNameObj = input = NameInput(null);
		});
		SceneManager.LoadSceneAsync("settings", LoadSceneMode.Single);
		Host.RunFrame();
		Assert.True(Host.RunUntil(() => State(input) == "INPUT_NAME", 100));
		Button exec = input.inputNameObj[InputName.EXEC_BUTTON].GetComponent<Button>();
		input.inputNameText[0].text = "Hanako";
		Host.RunFrame();
		Assert.True(exec.interactable);
		input.OnExecButtonClick();
		Assert.True(Host.RunUntil(() => State(settings) == "SCENE_END", 60));
		Assert.True(input.IsSuccess());
		Assert.Equal("Hanako", input.getUserName());
	}

	// --- the battle ----------------------------------------------------------------------------------

	// Stage 203: one wave of one enemy, then the boss. The formation's worker and the stage's wave
	// come from master data; the worker comes out once its gauge is full, a swipe sends it, it beats
	// the enemy, whose chest is collected; after the last wave the boss lands and is beaten.
	[Fact]
	public void BattleSpawnsTheUnitBeatsTheWaveCollectsItsChestThenBeatsTheBossAndSendsItsChests()
	{
		User u = Resident("1111111111", 0);
		SceneDefence sd = LoadDefence(203);
		Assert.True(Host.RunUntil(() => Units(sd) != null, 10));
		BattleServent unit = Units(sd).FindServentFromIdx(0);
		Assert.Equal(1, unit.GetId());
		Assert.False(unit.IsVisible());
		DataBase.MstBattleWave[] waves = (DataBase.MstBattleWave[])Get(Manager(sd), "mstBattleWave");
		Assert.Equal(3, Assert.Single(waves).enemy_id);

		Assert.True(Host.RunUntil(() => unit.IsVisible(), 600));
		Assert.Equal(100000, ((int[])Get(sd, "faceWaitParam"))[0]);
		Assert.True(Play(sd, true, null, () => ChestManager.Instance.GetExistsChestArray() != null, 600));
		Assert.Null(Units(sd).FindEnemyFromIdx(0));
		Assert.True(Play(sd, false, null, () => (bool)Get(sd, "is_boss_battle"), 300));
		// The chest's bonus (type 1) follows the first-clear bonus (type 0) among the items got.
		Assert.Equal(2, Get(sd, "getItemCount"));
		Assert.Equal(1, ((int[])Get(sd, "treasureCount"))[1]);
		Assert.True(Play(sd, false, null, () => Manager(sd).IsStart(), 600));
		Assert.True(Manager(sd).IsBossBattle());
		BattleBoss boss = Units(sd).FindBossFromIdx(0);
		Assert.True(boss.IsAppearLanding());

		// The boss (mst_boss_action) waits with two sides open, then hops and turns them by one; the
		// worker, sent again whenever it is back, hits it through an open side until it is beaten.
		// Its chests (mst_boss_bonus: 10 jewels, and 20 orbs one time in two) follow the stage's
		// items in BattleResult, and the server keeps them.
		List<DataBase.MstBossBonus> chests = (List<DataBase.MstBossBonus>)Get(boss, "mstBossBonus2");
		Assert.True(Play(sd, true, null, () => State(sd) == "RESULT_WIN_WAIT", 8000));
		Assert.Equal(0f, boss.GetHp());
		JObject sent;
		lock (TestEnv.Server) {
			sent = JObject.Parse(TestEnv.Server.Requests.FindLast(r => r["api"] == "BattleResult")["item_list"]);
		}
		bool orbs = chests.Exists(c => c.bonus_id == 3);
		List<string> want = new List<string> { "16x20", "14x10", "14x10" };
		if (orbs) {
			want.Add("16x20");
		}
		Assert.Equal(want.OrderBy(i => i), Enumerable.Range(1, sent.Count / 5).Select(i => sent["it_tp" + i] + "x" + sent["it_nm" + i]).OrderBy(i => i));
		Assert.Equal(20, (int)u.Entry["game_jewel"]);
		Assert.Equal(orbs ? 40 : 20, (int)u.Entry["game_orb"]);
	}

	// Stage 202: one wave, no boss, cleared for the first time. BattleResult carries the first-clear
	// bonus of 20 orbs and the chest's 10 jewels; the server and UserParameter have them and the
	// stage's clear mark, the result banner names the bonus and the item list shows both items; its
	// OK button returns to the map.
	[Fact]
	public void WonBattleSendsItsItemsAndFirstClearBonusAndShowsThem()
	{
		User u = Resident("1111111111", 0);
		SceneDefence sd = LoadDefence(202);
		Assert.True(Play(sd, true, null, () => State(sd) == "RESULT_WIN_WAIT", 1500));

		Dictionary<string, string> sent;
		lock (TestEnv.Server) {
			sent = TestEnv.Server.Requests.FindLast(r => r["api"] == "BattleResult");
		}
		Assert.Equal("202", sent["stage_id"]);
		Assert.Equal(JObject.Parse("{it_tp1:'16',it_id1:'0',it_nm1:'20',it_lv1:'0',it_ex1:'0',it_tp2:'14',it_id2:'0',it_nm2:'10',it_lv2:'0',it_ex2:'0'}"), JObject.Parse(sent["item_list"]), JToken.EqualityComparer);
		Assert.Equal(20, (int)u.Entry["game_orb"]);
		Assert.Equal(10, (int)u.Entry["game_jewel"]);
		Assert.Equal(2, (int)u.BattleMaps[0]["stage_clear"]);
		Assert.Equal(20, UserParameter.Instance.GetEntry().game_orb);
		Assert.Equal(10, UserParameter.Instance.GetEntry().game_jewel);
		Assert.Equal(2, UserParameter.Instance.GetBattleMap2().map_id);
		Assert.Equal(2, UserParameter.Instance.GetBattleMap2().stage_clear);
		Assert.Equal("初防衛ボーナス　成長のカギ×20", sd.resultMsg.subObj[4].GetComponent<Text>().text);
		GetItemList list = (GetItemList)Get(sd, "resultGetItemList");
		Assert.Equal(new[] { "成長のカギ", "ジュエル" }, Array.ConvertAll(list.contentObj.GetComponentsInChildren<ResultGetItemIcon>(), i => i.subObj[2].GetComponent<Text>().text));

		Assert.True(Host.RunUntil(() => State(list) == "GET_ITEM", 30));
		list.OkButton();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "map", 60));
	}

	// The first-clear bonus is queued at the start only while the stage (202, second of map 2) is not
	// cleared (with no battle map at all, the won battle above has it): with a battle map where fewer
	// stages of map 2 are cleared; not when map 2 has both stages cleared or a later map is reached.
	[Fact]
	public void FirstClearBonusIsQueuedOnlyForAStageNotYetCleared()
	{
		int[][] cases = { new[] { 2, 1, 1 }, new[] { 2, 2, 0 }, new[] { 3, 0, 0 } };
		foreach (int[] c in cases) {
			Resident("1111111111", 0, new JObject { ["user_id"] = 0, ["world_id"] = 1, ["map_id"] = c[0], ["stage_clear"] = c[1] });
			SceneDefence sd = LoadDefence(202);
			Assert.True(Host.RunUntil(() => Units(sd) != null, 10));
			Assert.Equal(c[2], Get(sd, "getItemCount"));
		}
	}

	// Stage 202 with nobody sent out: the enemy passes the dead line and the battle is lost. The
	// continue window takes 50 jewels (SetContinue) and the wave starts again; lost again with no
	// jewels left, continue is disabled and giving up returns to the map.
	[Fact]
	public void LostBattleContinuesForFiftyJewelsOrGivesUpToTheMap()
	{
		User u = Resident("1111111111", 50);
		SceneDefence sd = LoadDefence(202);
		Assert.True(Play(sd, false, null, () => ContinueAsks(sd), 900));
		Assert.True(Manager(sd).IsGameOver());
		Assert.False((bool)Get(sd, "winFlag"));
		ContinueWin win = (ContinueWin)Get(sd, "continueWin");
		Assert.True(win.subObj[2].GetComponent<Button>().interactable);

		win.OkButton();
		Assert.True(Host.RunUntil(() => (bool)Get(sd, "is_start_action"), 120));
		Assert.Equal(0, (int)u.Entry["game_jewel"]);
		Assert.Equal(0, UserParameter.Instance.GetEntry().game_jewel);
		Assert.False(Manager(sd).IsGameOver());
		Assert.Equal(3, Units(sd).FindEnemyFromIdx(0).GetId());

		Assert.True(Play(sd, false, null, () => ContinueAsks(sd), 900));
		win = (ContinueWin)Get(sd, "continueWin");
		Assert.False(win.subObj[2].GetComponent<Button>().interactable);
		win.CancelButton();
		PopupWindow question = null;
		Assert.True(Host.RunUntil(() => (question = (PopupWindow)Get(win, "popupObject")) != null, 10));
		question.OnBackButtonExec();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "map", 120));
	}

	// The capture button slides the menus out, takes the shot and opens the capture menu; once it
	// closes the menus slide back. Pressed again while they slide, it takes another, and after that
	// the battle's menu is idle again.
	[Fact]
	public void CaptureAgainWhileTheMenusSlideBackEndsWithTheMenuIdle()
	{
		Resident("1111111111", 0);
		SceneDefence sd = LoadDefence(202);
		Assert.True(Host.RunUntil(() => Manager(sd) != null && Manager(sd).IsStart(), 300));
		CaptureMenu menu = sd.CaptureMenuObj.GetComponent<CaptureMenu>();
		for (int shot = 0; shot < 2; shot++) {
			sd.CaptureButton();
			Assert.True(Host.RunUntil(() => sd.CaptureMenuObj.activeSelf && State(menu) == "UNIT", 60));
			menu.OnBackButtonClick();
			Assert.True(Host.RunUntil(() => Get(sd, "state2").ToString() == "CAPTURE_IN_WAIT", 60));
		}
		Assert.True(Host.RunUntil(() => Get(sd, "state2").ToString() == "NONE", 60));
	}

	// Stage 201: the worker meets the first wave's enemy just short of the wall, which holds the
	// enemy there while it is knocked back. It still dies, and the wave ends.
	[Fact]
	public void EnemyKnockedBackAtTheWallDiesAndTheWaveEnds()
	{
		Resident("1111111111", 0);
		SceneDefence sd = LoadDefence(201);
		Assert.True(Host.RunUntil(() => Units(sd) != null, 10));
		RectTransform wall = (RectTransform)Get(Units(sd), "wall_rt");
		BattleEnemy enemy = null;
		Assert.True(Play(sd, true, null, () => (enemy = Units(sd).FindEnemyFromIdx(0)) != null && enemy.GetState() == BattleCharaBase.State.KNOCK_BACK
			&& wall.anchoredPosition.x - wall.sizeDelta.x / 2 - enemy.GetPos().x < 128f, 900));
		Assert.True(Play(sd, true, null, () => Manager(sd).IsWaveClear(), 300));
		Assert.Equal(0f, enemy.GetHp());
	}

	// With the battle flags 4-9 unset, each battle tutorial opens once in its turn (start, gauge,
	// first unit out, first unit sent, first fight, win) and the flags are saved on the server.
	[Fact]
	public void BattleTutorialsOpenOnceEachAndTheirFlagsAreSaved()
	{
		User u = Resident("1111000000", 0);
		SceneDefence sd = LoadDefence(202);
		List<int> opened = new List<int>();
		Assert.True(Play(sd, true, opened, () => State(sd) == "RESULT_WIN_WAIT", 2500));
		Assert.Equal(new[] { 500, 510, 520, 530, 540, 550 }, opened);
		Assert.Equal("1111111111", (string)u.Entry["tutorial_flag_list"]);
		Assert.Equal("1111111111", UserParameter.Instance.GetEntry().tutorial_flag_list);
	}

	static DefenceManager Manager(SceneDefence sd)
	{
		return (DefenceManager)Get(sd, "defence_manager");
	}

	static BattleCharaManager Units(SceneDefence sd)
	{
		return Manager(sd) == null ? null : Manager(sd).getBattleCharaManager();
	}

	// The continue window is open and asks.
	static bool ContinueAsks(SceneDefence sd)
	{
		ContinueWin win = (ContinueWin)Get(sd, "continueWin");
		return win != null && State(win) == "CONTINUE";
	}

	// Runs the battle until done() (true) or maxFrames (false), doing the player's part: with fight,
	// while an enemy or the boss is on the field, a swipe sends the first worker whenever it waits
	// at home; each tutorial page that opens is read and closed, its id noted.
	static bool Play(SceneDefence sd, bool fight, List<int> tutorials, Func<bool> done, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !done(); i++) {
			Host.RunFrame();
			TutorialWin tw = (TutorialWin)Get(sd, "TutorialWinObject");
			if (tw != null && State(tw) == "TUTORIAL") {
				tutorials.Add((int)Get(tw, "tutorialId"));
				tw.onOkButton();
			}
			BattleServent unit = Units(sd).FindServentFromIdx(0);
			if (fight && State(sd) == "NONE" && unit != null && unit.GetState() == BattleCharaBase.State.WAIT
				&& (Units(sd).FindEnemyFromIdx(0) != null || Units(sd).FindBossFromIdx(0) != null)) {
				Swipe(sd, unit);
			}
		}
		return done();
	}

	// A swipe to the right on the worker (on the left screen, camera A): it goes out along its lane.
	static void Swipe(SceneDefence sd, BattleServent unit)
	{
		Transform cam = sd.main_canvas.transform.Find("ScrollArea/Main Camera");
		Transform t = unit.GetGameObject().transform;
		Vector3 w = (t.Find("dot1").position + t.Find("dot2").position) * 0.5f;
		Vector3 p = new Vector3(w.x - cam.position.x + 0.165f * Screen.width, w.y - cam.position.y + Screen.height / 2f, 0);
		Input.SetMousePosition(p);
		Input.SetMouseButton(0, true);
		Host.RunFrame();
		Input.SetMousePosition(p + new Vector3(60, 0, 0));
		Host.RunFrame();
		Input.SetMouseButton(0, false);
		Host.RunFrame();
	}

	// --- the host's part ---------------------------------------------------------------------------

	// A new player (TestEnv.NewUser) who has hired a worker of character 1 into the formation's first
	// slot, quick for a short battle (its offsets), with the tutorial flags, jewels and battle map
	// asked for.
	static User Resident(string flags, int jewels, JObject battleMap = null)
	{
		return NewUser(u => {
			JObject p = Hire(u, 1);
			lock (TestEnv.Server) {
				p["move_offset"] = 250;
				p["temo_offset"] = 29;
				p["work_offset"] = 90;
				u.Entry["tutorial_flag_list"] = flags;
				u.Entry["game_jewel"] = jewels;
				if (battleMap != null) {
					u.BattleMaps.Add(battleMap);
				}
			}
		});
	}

	// The battle on map 2's stage as the map scene leaves it: the stage in the suspend parameter,
	// then the defence scene loaded over the resident one.
	static SceneDefence LoadDefence(int stageId)
	{
		SuspendParam sp = UserParameter.Instance.GetSuspendParameter();
		sp.battleMapId = 2;
		sp.battleStageId = stageId;
		UserParameter.Instance.SetSuspendParameter(sp);
		RegisterPrefabs();
		SceneDefence sd = null;
		Host.RegisterScene("defence", () => sd = BuildDefence());
		SceneManager.LoadSceneAsync("defence", LoadSceneMode.Additive);
		Host.RunFrame();
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("defence"));
		return sd;
	}

	// The defence scene: its script with the objects that its serialized fields name, the battle
	// field under the main canvas (two cameras, the lanes and the lists that characters go in) and
	// the UI canvas (pointer, radar, boss gauge, scroll buttons).
	static SceneDefence BuildDefence()
	{
		Transform canvas;
		SceneDefence sd = Scenes.Script<SceneDefence>(out canvas);
		sd.main_canvas = Ui<Canvas>("MainCanvas", canvas);
		Transform area = Ui("ScrollArea", sd.main_canvas.transform).transform;
		Ui("Main Camera", area, typeof(Camera));
		Ui("Sub Camera", area, typeof(Camera));
		Transform s1 = Ui("SortingCanvas1", area, typeof(Canvas)).transform;
		Transform s2 = Ui("SortingCanvas2", area, typeof(Canvas)).transform;
		Kids(Ui("SortingCanvas3", area, typeof(Canvas)).transform, "EffectList");
		Kids(s1, "ChestList", "AttributeList", "EffectList");
		Ui("Wall", s1, typeof(Image));
		Kids(s2, "BossList", "GuideList", "CharaList", "HpGageList");
		GameObject[] lines = Kids(Ui("Lines", s1).transform, "Line1", "Line2", "Line3", "Line4", "StartLine", "DeadLine");
		for (int i = 0; i < 4; i++) {
			Rt(lines[i]).anchoredPosition = new Vector2(0, 400 - 100 * i);
		}
		Rt(lines[4]).anchoredPosition = new Vector2(100, 0);
		Rt(lines[5]).anchoredPosition = new Vector2(200, 0);

		sd.ui_canvas = Ui<Canvas>("UICanvas", canvas);
		Transform ui = sd.ui_canvas.transform;
		// A screen-space canvas: the size of the screen, centred on it.
		Rt(ui.gameObject).sizeDelta = new Vector2(Screen.width, Screen.height);
		ui.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		Kids(ui, "CamSeparator");
		Ui("PointerCursor", ui, typeof(Animator));
		Kids(Ui("Gage", Ui("RaderGage", ui).transform).transform, "MarkList");
		Kids(Ui("BossHPGage", ui).transform, "gage");
		sd.scrollButtonObj = new GameObject[] { ScrollButton("ScrollRight", ui, false), ScrollButton("ScrollLeft", ui, true) };
		sd.ui_chest_list_rt = Rt(Ui("ChestBox", ui));
		sd.ui_chest_collect_ankers = Array.ConvertAll(Kids(sd.ui_chest_list_rt, "1", "2", "3", "4", "5"), Rt);

		sd.MenuObj = Kids(canvas, "Menu1", "Menu2", "Menu3");
		sd.UnitMenuObj = Kids(canvas, "UnitMenu");
		sd.faceContentObj = Ui("Faces", canvas);
		sd.hp_mod = Ui<HeaderPanel>("Header", canvas);
		sd.hp_mod.orb_text_obj = Ui("Orb", sd.hp_mod.transform);
		sd.hp_mod.jewel_text_obj = Ui("Jewel", sd.hp_mod.transform);
		sd.getItemPanel = Ui<GetItemPanel>("GetItemPanel", canvas);
		sd.rootObj = Ui("Root", canvas);
		sd.effectMsgRoot = Ui("EffectMsgRoot", canvas);
		sd.weak_object = Ui("Weak", canvas);
		sd.resultMsg = Ui<ResultMsg>("ResultMsg", canvas);
		sd.resultMsg.subObj = Kids(sd.resultMsg.transform, "Mine", "Win", "Lose", "Bonus", "BonusText");
		sd.resultMsg.subObj[4].AddComponent<Text>();
		sd.resultGetItem = Ui("ResultGetItem", canvas);
		sd.configMask = Ui("ConfigMask", canvas);
		sd.shopGameObject = Kids(canvas, "Shop0", "JewelShop");
		sd.CaptureMenuObj = CaptureMenu(canvas, sd.rootObj);
		sd.CaptureMaskObj = Ui("CaptureMask", canvas);
		return sd;
	}

	// The prefabs that the battle instantiates, each with the children and fields the code uses.
	static void RegisterPrefabs()
	{
		CommonPrefabs();
		Host.RegisterPrefab("Prefab/MetreLine", () => FontPrefab("MetreLine"));
		Host.RegisterPrefab("Prefab/GetItemIcon", () => {
			GetItemIcon gi = Ui("GetItemIcon", null, typeof(Image), typeof(GetItemIcon)).GetComponent<GetItemIcon>();
			gi.subObj = Kids(gi.transform, "Item", "Num");
			gi.itemSprite = new Sprite[5];
			return gi.gameObject;
		});
		// A character: its picture (with the sprite the animation shows) and animator.
		Func<GameObject> chara = () => {
			GameObject c = Ui("Chara", null);
			Ui("Image", c.transform, typeof(Image), typeof(Animator)).GetComponent<Image>().sprite = Resources.Load<Sprite>("images/Defence/chara");
			return c;
		};
		Host.RegisterPrefab("Prefab/Temotte", chara);
		Host.RegisterPrefab("Prefab/Enemy", chara);
		// The boss has no animator (it names no controller).
		Host.RegisterPrefab("Prefab/Boss", () => {
			GameObject c = Ui("Boss", null);
			Ui("Image", Ui("Mask", c.transform).transform, typeof(Image));
			return c;
		});
		Host.RegisterPrefab("Prefab/HpGage", () => { GameObject g = Ui("HpGage", null); Ui("gage", g.transform, typeof(Image)); return g; });
		Host.RegisterPrefab("Prefab/AttackEffect", () => Ui("AttackEffect", null, typeof(Image), typeof(Animator)));
		Host.RegisterPrefab("Prefab/GuideArrow", () => { GameObject g = Ui("GuideArrow", null); foreach (GameObject d in Kids(g.transform, "far", "front", "near", "back")) d.AddComponent<Image>(); return g; });
		Host.RegisterPrefab("Prefab/eff_dust", () => Ui("Dust", null));
		Host.RegisterPrefab("Prefab/WeakPoint", () => Ui("WeakPoint", null));
		Host.RegisterPrefab("Prefab/BossBarrier", () => {
			BossBarrier b = Ui<BossBarrier>("BossBarrier", null);
			b.barrierObj = Kids(b.transform, "B0", "B1", "B2", "B3", "B4", "B5");
			foreach (GameObject o in b.barrierObj) o.AddComponent<Image>();
			b.weakPointObj = Kids(b.transform, "Weak");
			return b.gameObject;
		});
		// A boss's chest on its way out: its picture, one sprite a kind of chest (mst_boss_bonus.treasure_box).
		Host.RegisterPrefab("Prefab/BossTreasureBox", () => {
			BossTreasureBox t = Ui("BossTreasureBox", null, typeof(Image), typeof(BossTreasureBox)).GetComponent<BossTreasureBox>();
			t.treasureBox = new Sprite[3];
			return t.gameObject;
		});
		Host.RegisterPrefab("Prefab/EffectMsg", () => {
			EffectMsg m = Ui<EffectMsg>("EffectMsg", null);
			m.subObj = Kids(m.transform, "Start", "Wave", "Boss");
			m.startObj = Kids(m.subObj[0].transform, "Text");
			m.waveObj = Kids(m.subObj[1].transform, "Text", "W1", "W2", "W3", "W4", "W5", "Final");
			m.bossObj = Kids(m.subObj[2].transform, "Boss", "Warning0", "Warning1", "XUp", "XDown");
			return m.gameObject;
		});

		// The windows of the result: the item list, the continue window with its help, and the
		// tutorial's.
		Host.RegisterPrefab("Prefab/GetItemList", () => {
			GetItemList l = Ui<GetItemList>("GetItemList", null);
			l.subObj = Kids(l.transform, "Window");
			l.contentObj = Ui("Content", l.subObj[0].transform);
			return l.gameObject;
		});
		Host.RegisterPrefab("Prefab/ResultGetItemIcon", () => {
			ResultGetItemIcon r = Ui<ResultGetItemIcon>("ResultGetItemIcon", null);
			r.subObj = Kids(r.transform, "Mine", "Treasure", "Name", "Unused", "Num", "Item");
			r.subObj[1].AddComponent<Image>();
			r.subObj[2].AddComponent<Text>();
			r.subObj[4].AddComponent<Text>();
			r.subObj[5].AddComponent<Image>();
			r.itemSprite = new Sprite[6];
			return r.gameObject;
		});
		Host.RegisterPrefab("Prefab/ContinueWin", () => {
			ContinueWin w = Ui<ContinueWin>("ContinueWin", null);
			w.subObj = Kids(w.transform, "Window", "Jewels", "Ok", "GiveUp");
			w.subObj[2].AddComponent<Button>();
			w.subObj[3].AddComponent<Button>();
			return w.gameObject;
		});
		Host.RegisterPrefab("Prefab/ContinueHelp", () => {
			ContinueHelp h = Ui<ContinueHelp>("ContinueHelp", null);
			h.subObj = Kids(h.transform, "Window", "Text");
			h.subObj[1].AddComponent<Text>();
			return h.gameObject;
		});
		TutorialPrefabs();
	}

	static RectTransform Rt(GameObject obj)
	{
		return (RectTransform)obj.transform;
	}
}
