using UnityEngine;

/// <summary>
/// The tutorial's pointing finger: made from its prefab under a parent, placed at one of the
/// fixed places of Position.
/// </summary>
public class FingerObj : MonoBehaviour {
	public enum Position {
		MAIN_MENU,			// メインメニュー
		MAIN_MENU2,			// メインメニュー（編成）
		MAIN_FORMATION,		// 編成
		MAIN_COMMAND,		// コマンド
		MAIN_GACHA,			// 召喚
		MAIN_GACHA_WIN,		// 召喚ウィンドウのハンドル
		MAIN_ROULETTE,		// ルーレット
		MAIN_BATTLE_WIN,	// バトル勝利後
		MAIN_BATTLE_02,		// バトル
	}

	private const string PREFAB_PATH = "Prefab/FingerObj";

	public Vector3[] positions;		// Positionごとのローカル座標

	public static FingerObj makeFigureObj(Transform parent) {
		GameObject obj = Instantiate(Resources.Load(PREFAB_PATH)) as GameObject;
		obj.transform.SetParent(parent, false);
		return obj.GetComponent<FingerObj>();
	}

	public void setPosition(Position position) {
		transform.localPosition = positions[(int)position];
	}

	public void setActive(bool active) {
		gameObject.SetActive(active);
	}

	public void Release() {
		Destroy(gameObject);
	}
}
