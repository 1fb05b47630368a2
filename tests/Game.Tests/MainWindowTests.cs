using System;
using System.IO;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static MainSceneTests;
using static TestEnv;

// The main (tower and mining) scene's windows: tutorial, BP and battle entry, unit menu, user info and
// inquiry, screenshot and share, and the windows that nothing opens.
public class MainWindowTests
{
	// The last tutorial step (14) opens the tutorial 120 window from master data; its two pages
	// are turned with taps on the mask, the jewel popup closes with a tap, and the step goes to 99
	// at the server with the 300 tutorial jewels, held here too, and the header comes back.
	[Fact]
	public void TutorialEndsAtStep99WithJewels()
	{
		User user = StartHome(u => u.Entry["tutorial_id"] = 14);
		TutorialWin tw = null;
		Assert.True(Host.RunUntil(() => (tw = Find<TutorialWin>()) != null, 60));
		Text text = tw.tutorialTextObj[0].GetComponent<Text>();
		Assert.Equal("Workers in the team dig for you.", text.text);
		Button mask = GameObject.Find("TapMask(Clone)").GetComponent<Button>();
		Host.RunFrames(12);
		mask.onClick.Invoke();
		Assert.Equal("That is all: here are 300 jewels.", text.text);
		mask.onClick.Invoke();
		Host.RunFrames(20);
		Assert.Equal("300ジュエルを入手しました", Find<PopupWindow>(w => w.transform.parent == main.rootObj.transform).popupText[0].text);
		Tap(Vector3.zero);
		Assert.True(Host.RunUntil(() => (int)user.Entry["tutorial_id"] == 99, 60));
		Host.RunFrames(2);
		Assert.Equal(300, (int)user.Entry["game_jewel"]);
		Assert.Equal(300, UserParameter.Instance.GetEntry().game_jewel);
		Assert.Null(Find<TutorialWin>());
		Assert.True(main.hp_mod.gameObject.activeSelf);
	}

	// From the second floor on the battle window shows BP (3 of 5 pips lit) and the time to the
	// next one; its button sends the material and players (SetPlayerAndEntry) and goes to the
	// battle map, marked as entered from the main scene.
	[Fact]
	public void BPWinShowsBPAndItsButtonGoesToTheMap()
	{
		string edit = DateTime.Now.AddSeconds(-125).ToString("yyyy-MM-dd HH:mm:ss");
		User user = StartHome(u => { u.Entry["island_id_max"] = 12; u.Entry["tower_num"] = 2; u.Entry["bp"] = 3; u.Entry["last_bp_edit"] = edit; });
		Host.RunFrames(2);
		BPWin bp = Find<BPWin>();
		for (int i = 0; i < 5; i++) {
			Assert.Equal(i < 3, bp.bpWinObj[BPWin.BPWIN_BP1 + i * 2].activeSelf);
			Assert.Equal(i >= 3, bp.bpWinObj[BPWin.BPWIN_BP1 + i * 2 + 1].activeSelf);
		}
		Assert.Matches("^回復 07:5[4-6]$", bp.bpWinTimerObj[BPWin.BPWIN_TIMER_TEXT].GetComponent<Text>().text);

		int sent = TestEnv.Server.Requests.Count;
		bp.onButtonClick();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "map", 120));
		Assert.Contains(TestEnv.Server.Requests.GetRange(sent, TestEnv.Server.Requests.Count - sent), r => r["api"] == "SetPlayerAndEntry" && r["user_id"] == user.Id.ToString());
		Assert.True(UserParameter.Instance.GetSuspendParameter().BattleMapFlag);
		Assert.Equal("main", UserParameter.Instance.GetSuspendParameter().BattleMapBack);
	}

	// The unit menu lists the players (Pick in slot 1, Shovel out of the team); the second time
	// it opens (from scale 0, where the cards' drop areas once collapsed), Shovel dragged onto the
	// second card joins slot 2, and once the menu has closed the island makes his worker and sends
	// it off with Pick's.
	[Fact]
	public void UnitMenuDragChangesFormationAndSendsTheWorker()
	{
		StartHome(u => { Hire(u, 1); Give(Define.ITEM_TYPE_CHAR, 2, 1); });
		main.unitMenuButton();
		Host.RunFrames(20);
		ServentContent[] icons = main.ssv[0].content_obj.GetComponentsInChildren<ServentContent>();
		Assert.Equal(new[] { "1:1", "2:0" }, Array.ConvertAll(icons, c => c.id + ":" + c.formId));
		main.unitMenuButton();
		Host.RunFrames(20);
		main.unitMenuButton();
		Host.RunFrames(20);

		ServentContent shovel = Find<ServentContent>(c => c.id == 2 && c.transform.parent == main.ssv[0].content_obj.transform);
		Drag(shovel.transform.position, main.SubObj[1].transform.position);
		DataBase.UsrFormation f = UserParameter.Instance.GetFormation(0);
		Assert.Equal(UserParameter.Instance.GetPlayer(2).player_id, f.player_id_2);
		Assert.Null(TemotteManager.FindServentChara(2));
		main.unitMenuButton();
		Assert.True(Host.RunUntil(() => TemotteManager.GetDepartureServentNum() == 2, 120));
		Assert.NotNull(TemotteManager.FindServentChara(2));
	}

	// The config button's window opens the user info, which shows the name, material, workers
	// and items; back in the config window, the inquiry opens a mail to support that carries the
	// name and the inquiry id (the user id in ten digits).
	[Fact]
	public void UserInfoShowsTheUserAndInquiryMailsSupport()
	{
		User user = StartHome(u => {
			Give(Define.ITEM_TYPE_CHAR, 1, 1);
			u.Entry["game_material_"] = "12345";
			foreach (int[] it in new[] { new[] { 1, 3 }, new[] { 3, 2 } }) {
				u.Items.Add(new JObject { ["user_id"] = u.Id, ["item_id"] = it[0], ["item_num"] = it[1] });
			}
		});
		main.configButton();
		ConfigWin config = null;
		Assert.True(Host.RunUntil(() => (config = Find<ConfigWin>()) != null, 10));
		Host.RunFrames(12);
		config.OnUsrInfoButtonClick();
		UsrInfoWin info = null;
		Assert.True(Host.RunUntil(() => (info = Find<UsrInfoWin>()) != null, 30));
		Assert.Equal("Tester", info.textObj[UsrInfoWin.TEXT_OBJ_NAME].GetComponent<Text>().text);
		Assert.Equal("12,345", Digits(info.textObj[UsrInfoWin.TEXT_OBJ_MATERIAL]));
		Assert.Equal("1", Digits(info.textObj[UsrInfoWin.TEXT_OBJ_KENKI]));
		Assert.Equal("3", Digits(info.textObj[UsrInfoWin.TEXT_OBJ_DRINK]));
		Assert.Equal("0", Digits(info.textObj[UsrInfoWin.TEXT_OBJ_ROULETTE]));
		Assert.Equal("2", Digits(info.textObj[UsrInfoWin.TEXT_OBJ_AP]));
		Host.RunFrames(12);
		info.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => Find<UsrInfoWin>() == null, 40));
		Host.RunFrames(12);

		config.OnInquiryButtonClick();
		MailWin mail = null;
		Assert.True(Host.RunUntil(() => (mail = Find<MailWin>()) != null, 30));
		Host.RunFrames(12);
		mail.OnTowerButton();
		string url = Host.LastOpenedURL;
		Assert.StartsWith("mailto:support@mailhost.example?subject=【Android】タワー&body=", url);
		Assert.Contains("\nプレイヤー名：Tester\nお問い合わせＩＤ：" + user.Id.ToString("D10") + "\n", url);
	}

	// The capture button clears the screen and takes the shot; in the capture menu, sharing
	// with no app installed says so over the error mask, and saving stores the picture, closes the
	// menu and the game goes on.
	[Fact]
	public void CaptureSharesWithNoAppAndSavesThePicture()
	{
		StartHome();
		main.CaptureButton();
		Assert.True(Host.RunUntil(() => main.CaptureMenuObj.activeSelf, 30));
		Assert.True(SceneMain.IsGameStop());
		Assert.True(File.Exists(SNSCapture.Instance.GetScreenshotFilePath()));
		CaptureMenu menu = main.CaptureMenuObj.GetComponent<CaptureMenu>();
		Host.RunFrames(12);
		menu.OnTwitterkButtonClick();
		Host.RunFrames(12);
		PopupWindow popup = Find<PopupWindow>(w => w.transform.parent == menu.root_obj.transform);
		Assert.Equal(Define.notInstallTW, popup.popupText[0].text);
		Assert.True(main.CaptureMenuMask.activeSelf);
		popup.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => !main.CaptureMenuMask.activeSelf, 30));

		menu.OnPictureButtonClick();
		Assert.True(Host.RunUntil(() => !SceneMain.IsGameStop(), 60));
		Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Pictures"), "*.png"));
	}

	// The login bonus window on the second login: the calendar has each day's bonus from
	// master data (material, keys, items, jewels), the first day checked and today marked; the get
	// button tells today's item, and the window closes after the popup.
	[Fact]
	public void LoginWinShowsCalendarAndTodaysItem()
	{
		Boot();
		LoginWin w = Ui<LoginWin>("LoginWin", null);
		w.loginObj = new GameObject[] { Ui("Mine", w.transform), Ui("Back", w.transform, typeof(Button)), Ui("Count", w.transform) };
		string[] parts = { "Mat", "Orb", "Jewel", "Mats", "Orbs", "Jewels", "Check", "Check2", "Item", "Items" };
		w.partsObj = Array.ConvertAll(parts, n => Ui(n, w.transform));
		foreach (GameObject part in w.partsObj) part.SetActive(false);
		DataBase.GetLoginBonus_Res res = new DataBase.GetLoginBonus_Res();
		res.login_item_list = new[] { new DataBase.item_list { item_type = (int)Define.ITEM_TYPE.ORB, item_num = 10 } };
		w.Initialize(res, 1);
		string[] cells = Array.ConvertAll(w.loginObj[LoginWin.OBJ_MINE].GetComponentsInChildren<RectTransform>(), t => t.name);
		Assert.Equal(new[] { "Mine", "Mat(Clone)", "Check(Clone)", "Orb(Clone)", "Check2(Clone)", "Item(Clone)", "Item(Clone)", "Mat(Clone)", "Orb(Clone)", "Jewel(Clone)" }, cells);
		Assert.Equal("2", Digits(w.loginObj[2]));
		Assert.True(w.partsObj[LoginWin.PARTS_OBJ_ORBS].activeSelf);
		Host.RunFrames(12);
		w.OnGetButtonClick();
		Host.RunFrames(2);
		PopupWindow popup = w.loginObj[LoginWin.OBJ_MINE].GetComponentInChildren<PopupWindow>();
		Assert.Equal("2日目のログインボーナスとして\n『成長のカギ』を\n10個を\n入手しました", popup.popupText[0].text);
		Host.RunFrames(12);
		popup.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => !w.IsActiveAndEnabled(), 40));
	}

	// Side episodes: episode 101 wants Pick in the collection, so it unlocks for a player who
	// has him and not for one who has only Shovel; its list entry shows NEW and a tap hands the
	// episode on.
	[Fact]
	public void ExepisodeUnlocksByCollectionAndItsIconHandsItOn()
	{
		Boot(u => Give(Define.ITEM_TYPE_CHAR, 2, 1));
		SE.Utility.Exepisode ex = new SE.Utility.Exepisode();
		UserParameter up = UserParameter.Instance;
		ex.Initialize(Parameter.Instance.GetExepisodeAll(), up.GetPlayerAll(), null, up.GetCollectionAll(), new DataBase.UsrExepisode[0]);
		Assert.Empty(ex.GetEnableExepisode());
		DataBase.UsrCollection pick = new DataBase.UsrCollection { item_type = Define.ITEM_TYPE_CHAR, item_id = 1 };
		ex.Initialize(Parameter.Instance.GetExepisodeAll(), up.GetPlayerAll(), null, new[] { pick }, new DataBase.UsrExepisode[0]);
		DataBase.MstExepisode[] open = ex.GetEnableExepisode();
		Assert.Equal(new[] { 101 }, Array.ConvertAll(open, e => e.episode_id));

		EpisodeItemIcon icon = Ui<EpisodeItemIcon>("Episode", null);
		icon.textObj = new[] { Ui<Text>("Name", icon.transform) };
		icon.otherObj = new[] { Ui("Base", icon.transform), Ui("Frame", icon.transform), Ui("Button", icon.transform, typeof(Button)), Ui("New", icon.transform) };
		icon.episodeId = open[0].episode_id;
		string tapped = null;
		icon.Initialize(1, "Episode 101", (id, flag) => tapped = id + ":" + flag);
		icon.RewriteButton();
		Assert.Equal("Episode 101", icon.textObj[0].text);
		Assert.True(icon.otherObj[3].activeSelf);
		icon.otherObj[2].GetComponent<Button>().onClick.Invoke();
		Assert.Equal("101:1", tapped);
	}

	// The stage window of map 1 for a player who has cleared its first stage: three stages
	// from master data, the first two open and the boss stage shut, each with its distance and BP,
	// no way up yet, the team's leader shown; a tap on a stage hands its id on.
	[Fact]
	public void StageWinShowsMapStagesAndWhichAreOpen()
	{
		Boot(u => {
			Hire(u, 1);
			u.BattleMaps.Add(new JObject { ["user_id"] = u.Id, ["world_id"] = 1, ["map_id"] = 1, ["stage_clear"] = 1 });
		});
		StageWin w = Ui<StageWin>("StageWin", null);
		w.stageObj = new[] { Ui("Name", w.transform, typeof(Text)), Ui("Thum", w.transform, typeof(Image)), Ui("Up", w.transform, typeof(Image)), Ui("Down", w.transform) };
		w.content_obj = Ui("Stages", w.transform);
		w.contentObj = Ui("Faces", w.transform);
		w.thumSp = new Sprite[2];
		int chosen = 0;
		w.Initialize(UserParameter.Instance.GetEntry(), 1, id => chosen = id);
		Assert.Equal("Meadow 1", w.stageObj[0].GetComponent<Text>().text);
		StageIcon[] stages = w.content_obj.GetComponentsInChildren<StageIcon>();
		Assert.Equal(new[] { 101, 102, 103 }, Array.ConvertAll(stages, i => i.stageId));
		Assert.Equal(new[] { true, true, false }, Array.ConvertAll(stages, i => i.iconObj[StageIcon.OBJ_ACTIVE].activeSelf));
		Assert.True(stages[2].iconObj[StageIcon.OBJ_BOSS_OFF].activeSelf);
		Assert.True(stages[2].iconObj[StageIcon.OBJ_BP2_OFF].activeSelf && !stages[2].iconObj[StageIcon.OBJ_BP3_OFF].activeSelf);
		Assert.Equal("700", Digits(stages[1].iconObj[StageIcon.OBJ_RANGE]));
		Assert.False(w.stageObj[2].activeSelf);
		Assert.True(w.stageObj[3].activeSelf);
		Assert.Equal(new[] { 1, 0, 0, 0 }, Array.ConvertAll(w.contentObj.GetComponentsInChildren<ServentContent>(), c => c.id));
		stages[1].OnButtonClick();
		Assert.Equal(102, chosen);
	}

	// A servant's detail once the voices are loaded (as the title loads them): name, nickname
	// and text from master data, and the voice button plays one of the servant's lines.
	[Fact]
	public void ServentDetailShowsTextsAndPlaysAVoice()
	{
		Boot();
		SE.NetClient.loadData voices = SE.NetClient.loadData.Instance;
		voices.Initialize();
		voices.setLoadData();
		Assert.True(Host.RunUntil(() => !voices.IsLoadData(), 100));
		voices.setVoiceData(false);
		Host.RunFrame();	// the flag is static: an earlier load's is cleared on the first frame
		Assert.True(Host.RunUntil(voices.IsAlreadyVoiceLoad, 100));

		ServentDetail d = Ui<ServentDetail>("Detail", null);
		d.myObject = new[] { Ui("Mine", d.transform), Ui("Back", d.transform), Ui("Voice", d.transform, typeof(Button)) };
		d.subObject = Kids(d.transform, "Sub", 5);
		d.serventObj = Ui("Servent", d.transform);
		d.servent_img = d.serventObj.AddComponent<Image>();
		Text[] texts = Array.ConvertAll(new[] { "Detail", "Name", "Name2", "Nick" }, n => Ui(n, d.transform, typeof(Text)).GetComponent<Text>());
		d.detail_text = texts[0]; d.name_text = texts[1]; d.name_text2 = texts[2]; d.nick_name_text = texts[3];
		d.textGameObj = Kids(d.transform, "TextObj", 3);
		d.nameObject = new[] { Ui("Attr", d.transform, typeof(Image)), Ui("Rare", d.transform, typeof(Image)) };
		Host.RunFrame();
		d.DispOn(1);
		Host.RunFrames(10);
		Assert.Equal(new[] { "Ready to dig!", "Pick", "Pick", "Pick the digger" }, Array.ConvertAll(texts, t => t.text));
		Assert.True(d.myObject[2].GetComponent<Button>().interactable);
		d.OnVoiceButtonClick();
		AudioSource voice = Array.Find(SoundManager.Instance.GetComponents<AudioSource>(), a => a.isPlaying);
		Assert.Contains(voice.clip.name, new[] { "Vo001_001", "Vo001_004" });
		d.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => !d.IsDisp(), 20));
	}

	// --- helpers ------------------------------------------------------------------------------

	static T Find<T>(Func<T, bool> match = null) where T : Component
	{
		foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects()) {
			foreach (T c in go.GetComponentsInChildren<T>()) {
				if (match == null || match(c)) return c;
			}
		}
		return null;
	}

	// The figures a FontManager drew under the object, read back from the digit pictures' names.
	static string Digits(GameObject holder)
	{
		string text = string.Empty;
		foreach (Transform icon in holder.GetComponentInChildren<FontManager>().content_obj.transform) {
			string name = icon.GetComponent<Image>().sprite.name;
			text += name.StartsWith("font_number_fat_") ? name.Substring(16, 1) : name.Contains("comma") ? "," : name.Contains("colon") ? ":" : "?";
		}
		return text;
	}

	// A drag with the mouse from one world point to another, then let go.
	static void Drag(Vector3 from, Vector3 to)
	{
		Vector3 centre = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
		Input.SetMousePosition(from + centre);
		Input.SetMouseButton(0, true);
		Host.RunFrame();
		Input.SetMousePosition(to + centre);
		Host.RunFrame();
		Input.SetMouseButton(0, false);
		Host.RunFrame();
	}
}
