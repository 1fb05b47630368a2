/*
 * Tracks one island on a map screen. Init stores the island's transforms and map number, resets
 * the tap flag and, when asked, builds a speech balloon beside the island. To build it, Init
 * gathers the master map rows for the current world and the next map number and takes their
 * highest tower_max. MakeBalloon then creates a clickable image under the add panel with two
 * figure labels: the next map number and that maximum. Clicking the balloon sets is_tap, which
 * callers read through IsTap.
 */
using UnityEngine;
using UnityEngine.UI;
using DataBase;

public class IslandObject {
	//*************
	//メンバ変数
	//*************
	//==================
	//公開メンバ変数情報
	//==================
	/// <summary>
	/// RectTransform情報
	/// </summary>
	public RectTransform rt; 
	/// <summary>
	/// floor addパネルのRecttransform情報
	/// </summary>
	public RectTransform add_panel_rt;

	/// <summary>
	/// ふきだしのimage情報
	/// </summary>
	public Image balloon_img;
	/// <summary>
	/// ボタンのbtn情報
	/// </summary>
	public Button balloon_btn;

	/// <summary>
	/// Map番号
	/// </summary>
	public int map_id;
	/// <summary>
	/// Highest tower_max among the next map's rows. Init sets it before MakeBalloon runs because
	/// the balloon's second label reads it; it keeps its old value when no balloon is built.
	/// </summary>
	public int max_tower_num;
	/// <summary>
	/// Set only by the balloon's click listener and reset to false on each Init.
	/// </summary>
	public bool is_tap;

	//*************
	//メンバ関数
	//*************
	/// <summary>
	/// 島の情報を初期化し、必要であればふきだしを作成する
	/// </summary>
	/// <param name="i_map_id">表示するマップ番号</param>
	/// <param name="i_rt">島のRectTransform</param>
	/// <param name="i_add_panel_rt">ふきだしを配置するパネルのRectTransform</param>
	/// <param name="is_balloon_make">ふきだしを作成するかどうか</param>
	public void Init(int i_map_id, RectTransform i_rt, RectTransform i_add_panel_rt, bool is_balloon_make){
		MstMap[] tower_max_distance = null;	// こちらのマップのtower_maxを格納するためのArray

		// 引数を確保する
		rt = i_rt;
		map_id = i_map_id;
		add_panel_rt = i_add_panel_rt;
		is_tap = false;

		if(is_balloon_make == false){
			// ふきだしを不要とする場合に通る脇道
			return;
		}

		// The island with map_id 12 keeps its stored fields but gets no tower maximum and no
		// balloon.
		if(map_id != 12){
			// 現在のワールドの次のマップに存在するMST_MAPテーブルのtower_maxから最大値を取得
			tower_max_distance = MakeMstMapArray(UserParameter.Instance.GetEntry().world_id, (map_id+1));
			max_tower_num = GetTowerMaxFromMstMapArray(tower_max_distance);

			// ふきだしを作成する（map_id 12の島は扱わない）
			MakeBalloon(map_id);
		}
	}

	GameObject MakeBalloon(int map_id){

		// 格納先gameobject
		GameObject balloon;
		GameObject map_no;
		GameObject max_floor_no;

		// ふきだし部分の初期化を行う
		balloon = new GameObject();
		balloon.name = "balloon";
		
		// balloon=ゲールオブジェクトをrtと紐づける
		RectTransform balloon_rt;
		balloon_rt = balloon.AddComponent<RectTransform>();
		
		// balloonパネルをadd_panel_rtの子供にする
		balloon_rt.SetParent(add_panel_rt, false);
		
		// 1倍のサイズ（拡大縮小なし）に設定する
		balloon_rt.localScale = Vector3.one;
		
		// 221×144のサイズに設定する
		balloon_rt.sizeDelta = new Vector2(221.0f, 144.0f);

		// Islands with a negative anchored x get the balloon to their right, others to their left,
		// 30 lower in both cases; for example, an island at (-200, 50) puts the balloon at (-20,
		// 20).
		if(rt.anchoredPosition.x < 0.0f){
			// 180.0f分右にしてから、30.0f分下に位置する
			balloon_rt.anchoredPosition = rt.anchoredPosition + new Vector2(180.0f, -30.0f);
		}else{
			// 170.0f分左にしてから、30.0f分下に位置する
			balloon_rt.anchoredPosition = rt.anchoredPosition + new Vector2(-170.0f, -30.0f);
		}

		// 背景であるタッチパネル要素を示すためのボタン要素の作成（ふきだし要素を操作していただくために貼る）
		balloon_img = balloon.AddComponent<Image>();

		string ResourcePath;
		// The same side test picks the sprite, so the R image pairs with the right-hand placement.
		if(rt.anchoredPosition.x < 0.0f){
			ResourcePath = "images/Island/btn_reform_R";
		}else{
			ResourcePath = "images/Island/btn_reform_L";
		}

		// resourcesに存在する画像ファイルを読み込む
		Sprite spriteImage = Resources.Load<Sprite>(ResourcePath);
		
		// ボタンのイメージ変更
		balloon_img.sprite = spriteImage;
		
		// 背景であるタッチパネル要素を示すためのボタン要素の作成（ふきだし要素を操作していただくために貼る）
		balloon_btn = balloon.AddComponent<Button>();
		
		// onClick情報を初期化する
		balloon_btn.onClick.RemoveAllListeners();
		
		// onClickのタップ情報を呼び出すように設定する
		balloon_btn.onClick.AddListener(tap_button);
		
		map_no = new GameObject();
		map_no.name = "MapNo";
		
		// MapNo=ゲールオブジェクトをrtと紐づける
		RectTransform map_no_rt;
		map_no_rt = map_no.AddComponent<RectTransform>();
		
		// MapNoパネルをballoon_rtの子供にする
		map_no_rt.SetParent(balloon_rt, false);
		
		// 1倍のサイズ（拡大縮小なし）に設定する
		map_no_rt.localScale = Vector3.one;
		map_no_rt.anchoredPosition = new Vector2(20.0f, 25f);
		
		// 数位図形
		FontManager map_no_text = map_no.AddComponent<FontManager>();
		map_no_text.content_obj = map_no; // 初期化
		map_no_text.Initialize(1,40); // 使用する数位ファイル(1)、サイズ40
		map_no_text.SetFontColor(2);
		// Shows the one-based map number padded to two digits; map_id 4 displays "05".
		map_no_text.SetFigureString(string.Format("{0:00}", map_id+1));		
		
		max_floor_no = new GameObject();
		max_floor_no.name = "MaxFloorNo";
		
		// MaxFloorNo=ゲールオブジェクトをrtと紐づける
		RectTransform max_floor_no_rt;
		max_floor_no_rt = max_floor_no.AddComponent<RectTransform>();
		
		// MaxFloorNoパネルをballoon_rtの子供にする
		max_floor_no_rt.SetParent(balloon_rt, false);
		
		// 1倍のサイズ（拡大縮小なし）に設定する
		max_floor_no_rt.localScale = Vector3.one;
		max_floor_no_rt.anchoredPosition = new Vector2(-25f, -8.0f);
		
		// 数位図形
		FontManager max_floor_no_text = max_floor_no.AddComponent<FontManager>();
		max_floor_no_text.content_obj = max_floor_no; // 初期化
		max_floor_no_text.Initialize(2,30); // 使用する数位ファイル(2)、サイズ30
		max_floor_no_text.SetFontColor(2);
		// Pads the maximum to two digits; a tower_max of 7 displays "07".
		max_floor_no_text.SetFigureString(string.Format("{0:00}", max_tower_num));

		return balloon;
	}

	public void tap_button(){
		// Logs the island's GameObject name before raising the flag.
		Debug.Log (rt.gameObject.name);
		is_tap = true;
	}

	/// <summary>
	/// 引数で取得した「worldID」「map情報」から
	/// 該当するMST_MAPテーブルの配列情報を生成する
	/// </summary>
	/// <returns>The mst map array.</returns>
	/// <param name="world_id">World identifier.</param>
	/// <param name="map_id">Map identifier.</param>
	public DataBase.MstMap[] MakeMstMapArray(int world_id, int map_id){

		DataBase.MstMap[] mm_array = null;
		// Two passes over all map rows: the first counts matches to size the array, the second
		// stores each match at its map_idx slot rather than in the order found. The map_idx values
		// of one world and map are therefore expected to run from 0 to count-1.
		int mm_array_idx = 0;

		// マップ数分カウントする
		foreach(DataBase.MstMap mm in Parameter.Instance.GetMapAll()){
			if(mm.world_id == world_id && mm.map_id == map_id){
				mm_array_idx++;
			}
		}
		
		// マップ数分の確保したメモリの配列を確保する
		mm_array = new DataBase.MstMap[mm_array_idx];
		
		// 初期化する
		mm_array_idx = 0;
		
		// 入れていく
		foreach(DataBase.MstMap mm in Parameter.Instance.GetMapAll()){
			if(mm.world_id == world_id && mm.map_id == map_id){
				mm_array[mm.map_idx] = mm;
			}
		}

		return mm_array;
	}

	/// <summary>
	/// 引数で取得した「MstMap配列」から
	/// MST_MAPテーブルのtower_maxの最大値を取得する
	/// </summary>
	/// <returns>The tower max from mst map array.</returns>
	/// <param name="mm_array">Mm array.</param>
	public int GetTowerMaxFromMstMapArray(DataBase.MstMap[] mm_array){
		
		// Keeps the first row seen, then replaces it only on a strictly larger tower_max, so ties
		// keep the earlier row; for tower_max values 3, 8, 8 the result is 8 from the second row.
		DataBase.MstMap mm_out = null;
		
		foreach(DataBase.MstMap mm_ary_Info in mm_array){
			
			if(mm_out == null){
				mm_out = mm_ary_Info;
			}else if(mm_out.tower_max < mm_ary_Info.tower_max){
				mm_out = mm_ary_Info;
			}
			
		}
		
		return mm_out.tower_max;
		
	}

	/// <summary>
	/// Reports whether the balloon was clicked since the last Init.
	/// </summary>
	public bool IsTap(){
		return is_tap;
	}
}
