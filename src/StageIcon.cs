/*
 * Shows one stage's icon on a map and handles taps on it. Initialize decides from the saved battle
 * progress in usrBattleMap whether the stage is reachable. It then switches the matching variants
 * of the iconObj children on or off: the base icon, the boss mark and up to three BP pips. It also
 * attaches digit displays for distance and wave. Initialize reads mapId, boss_id, needAp,
 * distance, wave and usrBattleMap, so those fields must be filled before it is called.
 * OnButtonClick sends stageId to the stageItem delegate that Initialize stored.
 */
using System;
using UnityEngine;
using DataBase;

/// <summary>
/// ステージアイコン
/// </summary>
public class StageIcon : MonoBehaviour
{
	// FontText読み込み用コード
	const string PREFAB_FONT_PATH = "Prefab/FontText";

	// 移動時間
	public const int MOVE_TIME = 10;

	// iconObjの配列用
	public const int OBJ_MINE = 0;
	/// <summary>
	/// These constants and the ones above index both iconObj and FMobject. OBJ_MAX (15) sets the
	/// size of FMobject, so iconObj needs at least that many slots for the indices Initialize uses.
	/// </summary>
	public const int OBJ_ACTIVE = 1;
	public const int OBJ_PASSIVE = 2;
	public const int OBJ_BOSS = 3;
	public const int OBJ_RANGE_TEXT = 4;
	public const int OBJ_WAVE_TEXT = 5;
	public const int OBJ_BP1 = 6;
	public const int OBJ_BP2 = 7;
	public const int OBJ_BP3 = 8;
	public const int OBJ_RANGE = 9;
	public const int OBJ_WAVE = 10;
	public const int OBJ_BP1_OFF = 11;
	public const int OBJ_BP2_OFF = 12;
	public const int OBJ_BP3_OFF = 13;
	public const int OBJ_BOSS_OFF = 14;
	public const int OBJ_MAX = 15;

	public	int					idx;
	public	int					mapId;
	public	int					stageId;
	public	int					distance;
	public	int					wave;
	public	int					boss_id;
	public	int					boss_name;
	public	string				map_name;
	public	int					needAp;
	public	UsrBattleMap		usrBattleMap;
	public	GameObject[]		iconObj;
	public	stageItem			SI;		// デリゲート用

	bool				buttonDisable;			// ボタンを無効にする

	private GameObject 	prefab_font_resource;
	/// <summary>
	/// Holds the FontManager that DispParam created for each slot; in the code here only OBJ_RANGE
	/// and OBJ_WAVE are ever filled.
	/// </summary>
	private	FontManager[] FMobject = new FontManager[OBJ_MAX];

	/// <summary>
	/// Starts false and Initialize only ever sets it to true, so a second Initialize call keeps any
	/// earlier unlocked result.
	/// </summary>
	private	bool dispFlag = false;

	public StageIcon()
	{
	}

	void Start()
	{
	}


	void Update()
	{

	}

	public void Initialize(int index, stageItem callback)
	{

		// 有効ならFontテキストを表示する
		// ゲートの表示/非表示を決定する
		idx = index;
		SI = callback;

		// 表示フラグを決める
		if (usrBattleMap == null) {
			// With no progress record only the first stage, index 0, counts as reachable.
			if ( index == 0) {
				dispFlag = true;
			}
		} else {
			int		map_id = usrBattleMap.map_id;	
			int		stage_clear = usrBattleMap.stage_clear;
			// A fully cleared map moves progress to the start of the next map. For example, map_id
			// 2 with ALL_CLEAR is treated as map 3, stage 0, so all of map 2 and index 0 of map 3
			// become reachable.
			if (stage_clear >= (int)BattleStageClear.ALL_CLEAR) {
				map_id++;
				stage_clear = 0;
			}
			// Every stage on an earlier map is reachable. On the current map, indices 0 through
			// stage_clear are reachable; with stage_clear 2 that is indices 0, 1 and 2.
			if (mapId < map_id) {
				// 表示フラグを立てる
				dispFlag = true;
			} else if (mapId == map_id && index <= stage_clear) {
				dispFlag = true;
			}
		}

		if (dispFlag) {
			iconObj[OBJ_ACTIVE	].SetActive(true);
			iconObj[OBJ_PASSIVE].SetActive(false);
		} else {
			iconObj[OBJ_ACTIVE	].SetActive(false);
			iconObj[OBJ_PASSIVE].SetActive(true);
		}

		// A boss mark appears only when boss_id is non-zero, in its off variant while the stage is
		// locked.
		if (boss_id != 0) {
			if (dispFlag) {
				iconObj[OBJ_BOSS].SetActive(true);
				iconObj[OBJ_BOSS_OFF].SetActive(false);
			} else {
				iconObj[OBJ_BOSS].SetActive(false);
				iconObj[OBJ_BOSS_OFF].SetActive(true);
			}
		} else {
			iconObj[OBJ_BOSS].SetActive(false);
			iconObj[OBJ_BOSS_OFF].SetActive(false);
		}

		// BP
		iconObj[OBJ_BP1].SetActive(false);
		iconObj[OBJ_BP2].SetActive(false);
		iconObj[OBJ_BP3].SetActive(false);
		iconObj[OBJ_BP1_OFF].SetActive(false);
		iconObj[OBJ_BP2_OFF].SetActive(false);
		iconObj[OBJ_BP3_OFF].SetActive(false);
		switch (needAp) {
		case 0:

			break;
		case 1:
			if (dispFlag) {
				iconObj[OBJ_BP1].SetActive(true);
			} else {
				iconObj[OBJ_BP1_OFF].SetActive(true);
			}
			break;
		case 2:
			if (dispFlag) {
				iconObj[OBJ_BP1].SetActive(true);
				iconObj[OBJ_BP2].SetActive(true);
			} else {
				iconObj[OBJ_BP1_OFF].SetActive(true);
				iconObj[OBJ_BP2_OFF].SetActive(true);
			}
			break;
		case 3:
			if (dispFlag) {
				iconObj[OBJ_BP1].SetActive(true);
				iconObj[OBJ_BP2].SetActive(true);
				iconObj[OBJ_BP3].SetActive(true);
			} else {
				iconObj[OBJ_BP1_OFF].SetActive(true);
				iconObj[OBJ_BP2_OFF].SetActive(true);
				iconObj[OBJ_BP3_OFF].SetActive(true);
			}
			break;
		default:
			break;
		}

		// 距離はフォント
		// ウェーブ数は、徒歩に変更になったので不要になった
		iconObj[OBJ_RANGE_TEXT].GetComponent<UnityEngine.UI.Text>().text = "M";
		iconObj[OBJ_WAVE_TEXT ].GetComponent<UnityEngine.UI.Text>().text = String.Empty;

		// Font表示
		DispParam(OBJ_RANGE, 3, 32, 0, FontManager.DispState.RIGHT);
		FMobject[OBJ_RANGE].SetFigureLong(distance);

		DispParam(OBJ_WAVE, 2, 32, 0, FontManager.DispState.LEFT);
		FMobject[OBJ_WAVE].SetFigureLong(wave);

		// ボタンが無効かどうか
		buttonDisable = false;
	}


	/// <summary>
	/// Loads the font prefab on first use, clones it and parents it to iconObj[objNum] with
	/// worldPositionStays false, so it takes the parent's local layout. The x offset is half the
	/// parent width to the left plus a quarter of the font size. For a width of 100 and a size of
	/// 32 this gives -50 + 8 = -42, and y is 0. The result is also stored in FMobject[objNum].
	/// </summary>
	FontManager	DispParam(int objNum, int length, int fontSize, int font_color = 0, FontManager.DispState dispState = default(FontManager.DispState)) {
		

		if (prefab_font_resource == null) {
			prefab_font_resource = Resources.Load (PREFAB_FONT_PATH) as GameObject;
		}
		GameObject fontObject = Instantiate (prefab_font_resource);
		
		RectTransform r = iconObj [objNum].GetComponent<RectTransform>();

		Vector2 pos = r.sizeDelta;
		pos.x = -pos.x / 2 + fontSize / 4f;
		pos.y = 0;
		fontObject.transform.SetParent (iconObj[objNum].transform, false);
		FontManager FM = fontObject.GetComponent<FontManager>();

		FM.Initialize (length, fontSize, pos, dispState);
		FM.SetFontColor (font_color);
		FMobject [objNum] = FM;
		return FM;
	}

	/// <summary>
	/// Passes stageId, not the list position idx, to the stored callback; with no callback the tap
	/// does nothing.
	/// </summary>
	public void OnButtonClick()
	{
		if (SI != null) {
			SI(stageId);
		}
	}
}
