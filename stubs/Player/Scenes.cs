// Stand-in: the host's part, playing the engine for the start. The project holds no scene files, so
// this builds what the "boot", "modules" and "title" scenes hold, as their files would: each scene
// class on its "script" object, the Canvas and EventSystem, the resident objects of "modules", and
// the objects that those scripts' serialized fields name and that the code from boot to the title's
// start button touches; the tests add the windows that a tap on the title opens. Later scenes load
// empty here: "home" (SceneMain's scene, which the title loads next) is built by the tests, as are
// "defence", "opening", "configure" and "settings"; "map" and "episode" have no script in this code
// base.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes {
	public static void RegisterAll() {
		Host.RegisterScene("boot", Boot);
		Host.RegisterScene("modules", Modules);
		Host.RegisterScene("title", () => Title());
	}

	// The logo: a fade panel over the screen, and two objects hidden as not yet made when it ends.
	static void Boot() {
		Transform canvas;
		SceneBoot boot = Script<SceneBoot>(out canvas);
		boot.otherObj = new GameObject[] { Obj("Other1", canvas), Obj("Other2", canvas) };
		boot.fadeObj = Obj("Fade", canvas, typeof(Image));
		new GameObject("EventSystem");
	}

	// The resident scene, loaded once under every other: Module with its overlays on its canvas, the
	// screen fade, the error popup of CommonObject, and the managers found through Instance.
	static void Modules() {
		GameObject module = new GameObject("Module", typeof(Module), typeof(UserParameter), typeof(Parameter),
			typeof(SE.NetClient.loadData), typeof(SoundManager));
		Canvas canvas = new GameObject("Canvas", typeof(Canvas)).GetComponent<Canvas>();
		Transform t = canvas.transform;
		Module m = module.GetComponent<Module>();
		m.canvas = canvas;
		// In the order of Define.NOW_LOADING_*.
		m.nowLoadingObj = new GameObject[] { Obj("NowLoadingServer", t), Obj("NowLoadingScene", t), Obj("NowLoadingOther", t) };
		m.sideMaskObj = Obj("SideMask", t);
		Obj("PopupParent", t);
		Obj("Fade", t, typeof(Image), typeof(Fade));

		CommonObject common = Obj("CommonObject", t, typeof(CommonObject)).GetComponent<CommonObject>();
		PopupManager popup = Obj("Popup", common.transform, typeof(PopupManager)).GetComponent<PopupManager>();
		popup.m_Title = Obj("Title", popup.transform, typeof(Text)).GetComponent<Text>();
		common.m_Info = Obj("Info", popup.transform, typeof(Text)).GetComponent<Text>();
		popup.m_OkButton = Obj("OK", popup.transform, typeof(Button)).GetComponent<Button>();
		popup.m_CancelButton = Obj("Cancel", popup.transform, typeof(Button)).GetComponent<Button>();
		popup.m_DebugInfo = Obj("DebugInfo", popup.transform);
		Set(common, "m_Popup", popup);
		m.eventSystemObj = new GameObject("EventSystem");
	}

	// The title: version text, the "push start" sign and the now-loading sign of the master load. The
	// windows that a tap opens (subMenu 0, 1 and 3, the name input, the mask) aren't on the way there.
	public static SceneTitle Title() {
		Transform canvas;
		SceneTitle title = Script<SceneTitle>(out canvas);
		title.textObj = new Text[] { Obj("Version", canvas, typeof(Text)).GetComponent<Text>() };
		title.push_obj = Obj("PushStart", canvas);
		title.subMenu = new GameObject[] { null, null, Obj("NowLoading", canvas), null };
		new GameObject("EventSystem");
		return title;
	}

	// A scene's "script" object with its scene class, and the Canvas that SceneBase looks for.
	public static T Script<T>(out Transform canvas) where T : SceneBase {
		canvas = new GameObject("Canvas", typeof(Canvas)).transform;
		return new GameObject("script").AddComponent<T>();
	}

	static GameObject Obj(string name, Transform parent, params Type[] components) {
		GameObject obj = new GameObject(name, components);
		obj.transform.SetParent(parent, false);
		return obj;
	}

	// A private serialized field, as the scene file sets it.
	static void Set(object obj, string field, object value) {
		obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(obj, value);
	}
}
