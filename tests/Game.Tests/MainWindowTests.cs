using System;
using System.IO;
using System.Reflection;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main (tower and mining) scene's windows: tutorial, BP and battle entry, unit menu, user info and
// inquiry, screenshot and share, and the windows that nothing opens.
public class MainWindowTests
{
	[Fact]
	public void Probe()
	{
		StreamWriter log = new StreamWriter("/tmp/main2-probe.txt");
		TextWriter old = Console.Out;
		Console.SetOut(log);
		try {
			User u = Boot(e => e["tutorial_id"] = 99);
			LoadMain();
			Host.RunFrames(30);
		} finally {
			Console.SetOut(old);
			log.Close();
		}
	}

	// --- the host's part -----------------------------------------------------------------------

	// The resident scene, master data from the server, and a new user made as the title makes one
	// (CreateUserID, then GetUserInfo into UserParameter); edit sets the user's records first.
	static User Boot(Action<JObject> edit = null)
	{
		TestEnv.Begin();
		Scenes.RegisterAll();
		SceneManager.LoadSceneAsync("modules", LoadSceneMode.Single);
		Assert.True(Host.RunUntil(Module.IsLoaded, 20));
		Parameter.Instance.LoadMaster();
		Assert.True(Host.RunUntil(() => Parameter.Instance.IsLoadEnd(), 200));
		string reply = null;
		SE.NetClient.ServerControl.Instance.CreateUserID("Tester", string.Empty, t => reply = t);
		Assert.True(Host.RunUntil(() => reply != null, 200));
		SaveDataUser su = new SaveDataUser();
		su.userId = (int)JObject.Parse(reply)["uid"];
		UserParameter.Instance.UserData = su;
		User u = TestEnv.Server.Users[su.userId];
		if (edit != null) edit(u.Entry);
		reply = null;
		SE.NetClient.ServerControl.Instance.GetUserInfo(new int[] { su.userId }, 0, string.Empty, t => reply = t);
		Assert.True(Host.RunUntil(() => reply != null, 200));
		UserParameter.Instance.SetUserParameter(reply);
		return u;
	}

	static SceneMain LoadMain()
	{
		Host.RegisterScene("main", BuildMain);
		SceneManager.LoadSceneAsync("main", LoadSceneMode.Additive);
		Host.RunFrame();
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("main"));
		Host.RunFrames(2);
		return SceneMain.GetInstance();
	}

	static void BuildMain()
	{
		Transform canvas = new GameObject("Canvas", typeof(Canvas)).transform;
		Transform root = Ui("Root", canvas).transform;
		SceneMain m = new GameObject("script").AddComponent<SceneMain>();
		m.rootObj = root.gameObject;
		m.cam = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
		m.BackGroundSprite = new Sprite[1];
		m.scroll_rect_obj = Ui("Scroll", canvas, typeof(ScrollRect)).GetComponent<ScrollRect>();
		m.scroll_bg_obj = Ui("Content", m.scroll_rect_obj.transform);
		Transform bg = m.scroll_bg_obj.transform;
		m.ground_obj = Ui("Ground", bg, typeof(Image));
		m.effect_add_canvases = new Canvas[5];
		m.temo_hasigo_rt = Rt("Hasigo", bg);
		m.hasigo_obj = Rt("HasigoObj", bg);
		m.tower_rt = Rt("Towers", bg);
		m.tower_build_panel = Ui("BuildPanel", bg, typeof(TowerBuildPanel)).GetComponent<TowerBuildPanel>();
		m.island_parent_rt = Rt("Islands", bg);
		m.tower_add_panel_rt = Rt("AddPanel", bg);
		m.tower_leave_rt = Rt("Leave", bg);
		m.tower_clear_grats = Ui("Grats", bg);
		m.pilon_obj = Ui("Pilons", bg);
		m.mine_rt = Rt("Mines", bg);
		m.mine_icon_rt = Rt("MineIcons", bg);
		m.temotte_obj = Ui("Temottes", bg);
		m.office_rt = Rt("Office", bg);
		m.material_obj = Ui("Materials", bg);
		m.collect_obj = Ui("Collect", bg);
		m.crane_normal = Ui("CraneNormal", bg, typeof(Image), typeof(CraneObject));
		m.crane_rare = Ui("CraneRare", bg, typeof(Image), typeof(CraneObject));
		m.finger_ball = Ui("FingerBall", canvas, typeof(Image));
		m.boost_img = Ui("Boost", canvas, typeof(Image), typeof(FontManager)).GetComponent<Image>();
		m.boost_img.GetComponent<FontManager>().content_obj = m.boost_img.gameObject;
		HeaderPanel hp = Ui("Header", canvas, typeof(HeaderPanel)).GetComponent<HeaderPanel>();
		hp.orb_text_obj = Ui("Orb", hp.transform);
		hp.jewel_text_obj = Ui("Jewel", hp.transform);
		m.hp_mod = hp;
		UnitMenuPanel ump = Ui("UnitMenu", canvas, typeof(UnitMenuPanel)).GetComponent<UnitMenuPanel>();
		ump.material_text_obj = Ui("Material", ump.transform);
		m.ump_mod = ump;
		m.gachaBarRootObj = Ui("GachaBar", canvas);
		m.gachaExecRootObj = Ui("GachaExec", canvas);
		m.UnitMenuObj = new GameObject[] { Ui("Unit0", canvas), Ui("Unit1", canvas), Ui("Unit2", canvas, typeof(Image)) };
		m.HeadderObj = new GameObject[] { Ui("Config", canvas, typeof(Image), typeof(Button), typeof(ConfigButton)), Ui("Capture", canvas),
			Ui("Ad", canvas), Ui("Roulette", canvas, typeof(Image), typeof(Button), typeof(RouletteButton)) };
		m.MenuObj = new GameObject[] { Ui("Menu0", canvas) };
		m.PopupObj = new GameObject[] { Ui("Popup", canvas, typeof(PopupWindow)) };
		m.msvRect = Ui("Msv", canvas, typeof(ScrollRect)).GetComponent<ScrollRect>();
		m.scrollButtonObj = new GameObject[] { Ui("ScrollL", canvas, typeof(scrollMenu)), Ui("ScrollR", canvas, typeof(scrollMenu)) };
		m.BPWinObj = Ui("BPWinParent", canvas);
		new GameObject("EventSystem");
	}

	static GameObject Ui(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name, components);
		go.AddComponent<RectTransform>();
		go.transform.SetParent(parent, false);
		return go;
	}

	static RectTransform Rt(string name, Transform parent)
	{
		return (RectTransform)Ui(name, parent).transform;
	}
}
