using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestEnv;

/// <summary>
/// The title's jobs: first play, the user sync, master data, take-over, pending rewards, the
/// purchase check, voice download and the texts of the config window, each from the handler the
/// scene wires, through frames and the server stand-in.
/// </summary>
public class TitleTests
{
	[Fact]
	public void NewPlayerReadsTermsAgreesNamesAndStartsTheOpening()
	{
		TestEnv.Begin();
		SceneTitle title = OpenTitle();
		title.TapStart();
		PolicyWin policy = title.subMenu[0].GetComponent<PolicyWin>();
		Assert.True(Host.RunUntil(() => policy.IsEnable(), 60));

		policy.OnPrivacyButtonClick();
		PrivacyWin privacy = policy.policyObj[PolicyWin.PRIVACY2_OBJ].GetComponent<PrivacyWin>();
		Assert.True(Host.RunUntil(() => State(privacy) == "POLICY", 60));
		Assert.Equal(MasterText("mst_privacy", 0), privacy.privacyText[0].text);
		privacy.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => policy.IsEnable(), 60));
		policy.OnPolicyButtonClick();
		Policy2Win terms = policy.policyObj[PolicyWin.POLYCY2_OBJ].GetComponent<Policy2Win>();
		Assert.True(Host.RunUntil(() => State(terms) == "POLICY", 60));
		Assert.Equal(MasterText("mst_policy", 0), terms.policyText[0].text);
		terms.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => policy.IsEnable(), 60));
		policy.OnAgreeButtonClick();

		// An empty name can't be sent: OK stays disabled and a press is dropped.
		InputName input = title.inputNameObj;
		Assert.True(Host.RunUntil(() => State(input) == "INPUT_NAME", 60));
		int users = TestEnv.Server.Users.Count;
		Assert.False(input.inputNameObj[InputName.EXEC_BUTTON].GetComponent<Button>().interactable);
		input.OnExecButtonClick();
		Host.RunFrames(5);
		Assert.Equal("INPUT_NAME", State(input));
		Assert.Equal(users, TestEnv.Server.Users.Count);

		input.inputFieldObj[0].text = input.inputNameText[0].text = "Taro";
		input.OnExecButtonClick();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "episode", 300));
		int uid = UserParameter.Instance.UserID;
		Assert.Equal("Taro", (string)TestEnv.Server.Users[uid].Entry["user_name"]);
		Assert.Equal(uid, Load<SaveDataUser>("savedata_user.bin").userId);
		Assert.True(Load<SuspendParam>(SVFileName.SUSPENDPARAM_NAME).OpeningFlag);
	}

	[Fact]
	public void SavedUserIsRefreshedFromTheServerBeforeMasterData()
	{
		TestEnv.Begin();
		int uid = SavedUser("Hanako");
		int first = TestEnv.Server.Requests.Count;
		OpenTitle();

		Assert.Equal("Hanako", UserParameter.Instance.GetEntry().user_name);
		string[] apis = TestEnv.Server.Requests.Skip(first).Select(r => r["api"]).ToArray();
		Assert.Equal(new[] { "GetUserInfo", "GetMasterTable" }, apis.Take(2));
		Assert.Equal(uid.ToString(), TestEnv.Server.Requests[first]["user_id"]);
	}

	// After a first start that saved master data, the server wants a newer app and has new terms: the
	// next start loads none of it and asks for the update.
	[Fact]
	public void OldAppIsAskedToUpdateAndLoadsNoNewMasterData()
	{
		TestEnv.Begin();
		OpenTitle();
		JObject master = TestEnv.Server.Master;
		JToken system = master["1"]["mst_system"][0]["version"], terms = master["1"]["mst_version"][3]["version"];
		master["1"]["mst_system"][0]["version"] = "1.0.2";
		master["1"]["mst_version"][3]["version"] = 2;
		try {
			Host.Reset();
			int first = Requests("GetMasterTable");
			SceneTitle title = OpenTitle();
			Assert.Equal(1, Requests("GetMasterTable") - first);
			Assert.False(title.push_obj.activeSelf);
			PopupManager popup = CommonObject.Instance.Popup;
			Assert.True(popup.gameObject.activeSelf);
			popup.m_OkButton.onClick.Invoke();
			Assert.Contains("play.google.com", Host.LastOpenedURL);
		} finally {
			master["1"]["mst_system"][0]["version"] = system;
			master["1"]["mst_version"][3]["version"] = terms;
		}
	}

	[Fact]
	public void TakeOverRegisteredInConfigReloadsTheUserOnANewDevice()
	{
		TestEnv.Begin();
		int uid = SavedUser("Jiro");
		Transform root = LoadModules(false);
		ConfigWin config = ConfigWin.makeConfigWin(root, new GameObject("Mask"), null);
		Assert.True(Host.RunUntil(() => State(config) == "CONFIG", 60));
		config.OnUsrIdButtonClick();
		UsrIdWin reg = null;
		Assert.True(Host.RunUntil(() => (reg = root.GetComponentInChildren<UsrIdWin>()) != null && State(reg) == "USR_ID", 60));

		// Passwords that differ are refused before anything is sent.
		Type(reg, "secret1", "secret2");
		reg.OnExecButtonClick();
		Host.RunFrames(2);
		Assert.Equal(Define.takeOverMsg[1], reg.usrIdText[2].text);
		Assert.Null(TestEnv.Server.Users[uid].TakeOverPassword);

		Type(reg, "secret1", "secret1");
		reg.OnExecButtonClick();
		UsrIdEndWin end = null;
		Assert.True(Host.RunUntil(() => (end = root.GetComponentInChildren<UsrIdEndWin>()) != null, 100));
		string id = TestEnv.Server.Users[uid].TakeOverId;
		Assert.Equal(id, end.usrIdText[0].text);

		// A new device with no user: a wrong password is refused, the right one takes the user over.
		TestEnv.Begin();
		SceneTitle title = OpenTitle();
		title.TakingOverButton();
		UsrIdWin exe = title.subMenu[1].GetComponent<UsrIdWin>();
		Assert.True(Host.RunUntil(() => State(exe) == "USR_ID", 60));
		Type(exe, id, "wrong1");
		exe.OnExecButtonClick();
		Assert.True(Host.RunUntil(() => exe.usrIdText[2].text == Define.takeOverExeMsg[1] && State(exe) == "USR_ID", 100));
		Assert.Equal(0, UserParameter.Instance.UserID);

		Type(exe, id, "secret1");
		exe.OnExecButtonClick();
		UsrIdSuccess success = title.subMenu[3].GetComponent<UsrIdSuccess>();
		Assert.True(Host.RunUntil(() => State(success) == "USR_ID_END", 100));
		Assert.Equal(uid, UserParameter.Instance.UserID);
		Assert.Equal("Jiro", UserParameter.Instance.GetEntry().user_name);
		success.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "home", 300));
	}

	[Fact]
	public void PendingBuildTowerRewardIsFetchedAtStartAndCleared()
	{
		TestEnv.Begin();
		int uid = SavedUser("Saburo");
		SuspendParam sus = new SuspendParam();
		sus.Initialize();
		sus.build_tower_connect_status = 1;
		Save(sus, SVFileName.SUSPENDPARAM_NAME);
		SceneTitle title = OpenTitle();

		title.TapStart();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "home", 300));
		Assert.Equal(1, TestEnv.Server.Users[uid].ItemNum(Define.ITEM.SPIN));
		Assert.Equal(1, UserParameter.Instance.GetItemId(Define.ITEM.SPIN).item_num);
		Assert.Equal(0, Load<SuspendParam>(SVFileName.SUSPENDPARAM_NAME).build_tower_connect_status);
	}

	[Fact]
	public void UnconfirmedPurchaseIsReportedAtTheTitle()
	{
		TestEnv.Begin();
		int uid = SavedUser("Shiro");
		PurchaseSaveData receipt = new PurchaseSaveData { id = "kt_jw00000002", mflag = 2, receipt = "{}", signature = "sig", buydate = "2024-01-01 10:00:00", finish = false };
		Save(receipt, "purchasesavedata.bin");
		OpenTitle();

		Assert.True(Host.RunUntil(() => PM.PurchaseManager2.Instance.IsPurchaseComplete(), 60));
		Assert.Equal(550, (int)TestEnv.Server.Users[uid].Entry["social_jewel"]);
		Assert.Equal(550, UserParameter.Instance.GetEntry().social_jewel);
		Assert.True(Load<PurchaseSaveData>("purchasesavedata.bin").finish);
	}

	[Fact]
	public void VoicePacksDownloadFromTheTitleAndLoadIntoSoundManager()
	{
		TestEnv.Begin();
		SavedUser("Goro");
		SceneTitle title = OpenTitle();
		title.onDownloadButtonClick();
		Download download = title.rootObj.GetComponentInChildren<Download>();
		Assert.True(Host.RunUntil(() => State(download) == "DOWNLOAD", 60));

		download.onExecButtonClick();
		PopupWindow done = null;
		Assert.True(Host.RunUntil(() => (done = download.GetComponentInChildren<PopupWindow>()) != null, 300));
		Assert.Equal("placeholder kenkivoice001\n", File.ReadAllText(Path.Combine(TestEnv.DataPath, "kenkivoice001")));
		Assert.True(Load<SuspendParam>(SVFileName.SUSPENDPARAM_NAME).loadDataAllFlag);
		Assert.Equal(1, SoundManager.Instance.GetVoiceClipId(1));
		done.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "home", 300));
	}

	[Fact]
	public void ConfigShowsThePrivacyAndPolicyTextsOfMasterData()
	{
		TestEnv.Begin();
		Transform root = LoadModules(true);
		ConfigWin config = ConfigWin.makeConfigWin(root, new GameObject("Mask"), null);
		Assert.True(Host.RunUntil(() => State(config) == "CONFIG", 60));

		config.OnPrivacyButtonClick();
		PrivacyWin privacy = null;
		Assert.True(Host.RunUntil(() => (privacy = root.GetComponentInChildren<PrivacyWin>()) != null, 60));
		Assert.Equal(MasterText("mst_privacy", 0), privacy.privacyText[0].text);
		privacy.OnBackButtonClick();
		Assert.True(Host.RunUntil(() => State(config) == "CONFIG", 60));

		config.OnPolicyButtonClick();
		Policy2Win policy = null;
		Assert.True(Host.RunUntil(() => (policy = root.GetComponentInChildren<Policy2Win>()) != null, 60));
		Assert.Equal(MasterText("mst_policy", 0), policy.policyText[0].text);
	}

	//----------------------------------------------------------
	// The host's part: the title scene and the prefabs these jobs open, with the objects their
	// scripts touch.

	static void Register()
	{
		Scenes.RegisterAll();
		Host.RegisterScene("title", Title);
		ConfigPrefab();
		Host.RegisterPrefab("Prefab/UserIdWin", () => UsrId(null).gameObject);
		Host.RegisterPrefab("Prefab/UserIdEndWin", () => {
			UsrIdEndWin w = Ui<UsrIdEndWin>("UserIdEndWin", null);
			w.usrIdObj = new[] { w.gameObject };
			w.usrIdText = new[] { Ui<Text>("Id", w.transform) };
			return w.gameObject;
		});
		Host.RegisterPrefab("Prefab/PrivacyWin", () => Privacy(null).gameObject);
		Host.RegisterPrefab("Prefab/Policy2Win", () => Policy2(null).gameObject);
		Host.RegisterPrefab("Prefab/Download", () => {
			Download d = Ui<Download>("Download", null);
			d.downloadObj = new[] { d.gameObject, Ui("Title", d.transform, typeof(Text)), Ui("Text", d.transform, typeof(Text)),
				Ui("Exec", d.transform, typeof(Button)), Ui("Cancel", d.transform, typeof(Button)) };
			return d.gameObject;
		});
		CommonPrefabs();
	}

	// The start's title (Scenes.Title) with the windows that a tap opens: the terms (subMenu 0) with
	// their policy and privacy pages, the take-over (1) and its success (3), the name input, the mask.
	static void Title()
	{
		SceneTitle title = Scenes.Title();
		Transform canvas = title.push_obj.transform.parent;
		title.mask_obj = Ui("Mask", canvas);
		title.rootObj = canvas.gameObject;
		PolicyWin policy = Ui<PolicyWin>("PolicyWin", canvas);
		policy.policyObj = new GameObject[PolicyWin.PRIVACY2_OBJ + 1];
		policy.policyObj[PolicyWin.OBJ_MINE] = policy.gameObject;
		policy.policyObj[PolicyWin.POLYCY2_OBJ] = Policy2(canvas).gameObject;
		policy.policyObj[PolicyWin.PRIVACY2_OBJ] = Privacy(canvas).gameObject;
		UsrIdSuccess success = Ui<UsrIdSuccess>("UsrIdSuccess", canvas);
		success.usrIdObj = new[] { success.gameObject };
		success.usrIdText = new[] { Ui<Text>("Message", success.transform) };
		title.subMenu[0] = policy.gameObject;
		title.subMenu[1] = UsrId(canvas).gameObject;
		title.subMenu[3] = success.gameObject;
		title.inputNameObj = NameInput(canvas);
	}

	// Registration (mode 0) reads the two typed passwords from usrIdText 0 and 1, the take-over
	// (mode 1) the id and password from inputText: the texts of the two input fields.
	static UsrIdWin UsrId(Transform parent)
	{
		UsrIdWin w = Ui<UsrIdWin>("UserIdWin", parent);
		InputField id = Ui<InputField>("Id", w.transform), pw = Ui<InputField>("Password", w.transform);
		w.usrIdObj = new[] { w.gameObject };
		w.inputFieldObj = new[] { id, pw };
		w.inputText = new[] { Ui<Text>("Text", id.transform), Ui<Text>("Text", pw.transform) };
		w.usrIdText = new[] { w.inputText[0], w.inputText[1], Ui<Text>("Message", w.transform) };
		return w;
	}

	static PrivacyWin Privacy(Transform parent)
	{
		PrivacyWin w = Ui<PrivacyWin>("PrivacyWin", parent);
		GameObject scroll = Ui("ScrollView", w.transform);
		w.content_obj = Ui("Content", scroll.transform);
		w.privacyText = new[] { Ui<Text>("Text", w.content_obj.transform) };
		w.privacyObj = new[] { w.gameObject, null, w.privacyText[0].gameObject, scroll };
		return w;
	}

	static Policy2Win Policy2(Transform parent)
	{
		Policy2Win w = Ui<Policy2Win>("Policy2Win", parent);
		GameObject scroll = Ui("ScrollView", w.transform);
		w.content_obj = Ui("Content", scroll.transform);
		w.policyText = new[] { Ui<Text>("Text", w.content_obj.transform) };
		w.policyObj = new[] { w.gameObject, null, w.policyText[0].gameObject, scroll };
		return w;
	}

	//----------------------------------------------------------
	// Driving

	// Loads the title and runs it until it waits for a tap.
	static SceneTitle OpenTitle()
	{
		Register();
		SceneManager.LoadSceneAsync("title", LoadSceneMode.Single);
		SceneTitle title = null;
		Assert.True(Host.RunUntil(() => (title = (SceneTitle)UnityEngine.Object.FindObjectOfType(typeof(SceneTitle))) != null && State(title) == "MAIN_LOOP", 300));
		return title;
	}

	// The resident scene alone, as under the home screen, with this file's prefabs; its canvas.
	static Transform LoadModules(bool master)
	{
		Transform canvas = Modules(master);
		Register();
		return canvas;
	}

	// A user of an earlier run: made on the server, its id and entry saved on this device.
	static int SavedUser(string name)
	{
		int uid = CreateUser(name);
		Save(new SaveDataUser { userId = uid }, "savedata_user.bin");
		UsrParam param = new UsrParam();
		param.Initialize();
		param.entry.user_id = uid;
		Save(param, SVFileName.USRPARAM_NAME);
		return uid;
	}

	static void Type(UsrIdWin win, string first, string second)
	{
		win.inputFieldObj[0].text = win.inputText[0].text = first;
		win.inputFieldObj[1].text = win.inputText[1].text = second;
	}

	static T Load<T>(string file) where T : class, new()
	{
		SaveManager<T> sm = new SaveManager<T>(Application.persistentDataPath + "/", file);
		sm.Load();
		return sm.savedata;
	}

	static string MasterText(string table, int row)
	{
		return (string)TestEnv.Server.Master["4"][table][row]["message_content"];
	}
}
