using UnityEngine;

/// <summary>
/// Manager of the resident "modules" scene, which stays loaded under every other scene: the
/// now-loading overlays, the side masks, the canvas that popups go on, and the input switch.
/// </summary>
public class Module : MonoBehaviour {
	/// <summary>
	/// Now-loading types named by what waits: a scene change, a content download. The other
	/// types are the ints of Define.NOW_LOADING_*.
	/// </summary>
	public class NowLoadingType {
		public const int SE		= Define.NOW_LOADING_SCENE;
		public const int CTLD	= Define.NOW_LOADING_OTHER;
	}

	public Canvas		canvas;				// 常駐キャンバス（子のPopupParentにポップアップを置く）
	public GameObject[]	nowLoadingObj;		// NowLoading表示（種類ごと、Define.NOW_LOADING_*の順）
	public GameObject	sideMaskObj;		// 画面左右のマスク
	public GameObject	eventSystemObj;		// 入力（EventSystem）

	private static Module instance = null;
	private bool isStarted = false;

	void Awake() {
		instance = this;
	}

	void Start() {
		isStarted = true;
	}

	/// <summary>
	/// True once the resident scene's Module has run its Start.
	/// </summary>
	public static bool IsLoaded() {
		return instance != null && instance.isStarted;
	}

	/// <summary>
	/// Null until the resident scene has loaded.
	/// </summary>
	public static Module GetInstance() {
		return instance;
	}

	public void ShowNowLoading(int type) {
		nowLoadingObj[type].SetActive(true);
	}

	public void HideNowLoading(int type) {
		HideNowLoading(type, false);
	}

	/// <summary>
	/// Hides the overlay of type; with all, every overlay.
	/// </summary>
	public void HideNowLoading(int type, bool all) {
		for (int i = 0; i < nowLoadingObj.Length; i++) {
			if (all || i == type) {
				nowLoadingObj[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Makes type the load in force: the overlays of the other types go, type's stays as it is.
	/// </summary>
	public static void SetNowLoadingType(int type) {
		for (int i = 0; i < instance.nowLoadingObj.Length; i++) {
			if (i != type) {
				instance.nowLoadingObj[i].SetActive(false);
			}
		}
	}

	public void SideMaskEnabled() {
		sideMaskObj.SetActive(true);
	}

	public void SideMaskDisabled() {
		sideMaskObj.SetActive(false);
	}

	/// <summary>
	/// Turns input on or off.
	/// </summary>
	public static void EventSystemActive(bool active) {
		instance.eventSystemObj.SetActive(active);
	}
}
