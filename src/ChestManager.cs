/*
 * Keeps the treasure chests dropped during defence waves. ChestManager is a lazily created
 * singleton holding a list of Chest records, each wrapping a runtime GameObject with an Image.
 * Init must run before MakeChest, Update, GetExistsChestArray or either ReleaseChest, since those
 * use the list without a null check. MakeChest creates a hidden chest, and Chest.Update shows it
 * once its sprite texture is available. Collect and UpdateCollect fly a chest toward a target
 * while shrinking it, and the Release methods destroy the GameObjects as they drop the records.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 宝箱情報
/// </summary>
public class Chest {
	//===========================================================================
	public RectTransform rt;			// 宝箱のRectTransform
	public Image img;					// 宝箱Image
	public bool is_initialized = false;	// HPバーの初期化がされたか
	public bool is_collect = false;		// 獲得されたか

	public RectTransform target_rt;		// 集約対象
	public int collect_seq = 0;			// 集約シーケンス
	public int collect_wait = 0;		// 集約待ち

	public int wave_no = 0;				// Wave番号
	public int type = 0;				// アイテムタイプ
	public int bonus_id = 0;			// ボーナスID
	public int enemy_idx = 0;			// 敵のIndex番号(Stage.json)
	//===========================================================================

	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		// 初期化処理の後に表示する
		if(!is_initialized){
			// Until the image, its sprite and the sprite's texture all exist, the chest stays
			// hidden and this check repeats every frame.
			if(img == null){
				return;
			}
			if(img.sprite == null){
				return;
			}
			if(img.sprite.texture == null){
				return;
			}
			// Sizes the chest to the texture's pixel dimensions, so the sprite shows at native
			// size.
			rt.sizeDelta = new Vector2((float)(img.sprite.texture.width), (float)(img.sprite.texture.height));
			SetVisible(true);
			is_initialized = true;
		}
	}

	/// <summary>
	/// 表示・非表示切り替え
	/// </summary>
	public void SetVisible(bool visible)
	{
		if(img != null){
			img.enabled = visible;
		}
	}

	//===========================================================================
	// 宝箱集約

	// 集約開始
	public void Collect(RectTransform i_target_rt)
	{
		target_rt = i_target_rt;
		rt.anchoredPosition = Vector2.zero;		// 座標設定
		rt.localScale = new Vector2(3, 3);		// 拡大して飛ばす
		collect_wait = 0;						// 待ち時間
		collect_seq = 0;						// 集約Seq
		is_collect = true;						// 集約開始
	}

	// 集約中かどうか
	public bool IsCollect()
	{
		return is_collect;
	}

	// 集約Update
	public void UpdateCollect()
	{
		if(is_collect){
			switch(collect_seq){
				case 0:
					// The first call only raises collect_wait to 1 and the second moves on to
					// flying, so the chest shows enlarged at the parent's origin for one frame.
					if(collect_wait > 0){
						collect_seq++;	// 少し待機してから飛ぶ
					}
					collect_wait++;
					break;
				case 1:
					// 飛ぶ
					Vector3 vec = target_rt.position - rt.position;
					vec.x /= 2;
					vec.y /= 2;
					vec.z = 0;
					rt.position = rt.position + vec;
					rt.localScale = rt.localScale - new Vector3(0.34f, 0.34f);
					if(rt.localScale.x < 0 || rt.localScale.y < 0){
						// The next call then clears is_collect, which is what IsCollect reports to
						// callers.
						collect_seq = 99;	// 縮小して終了
					}
					break;
				case 99:
					// 集約終了
					is_collect = false;
					break;
			}
		}
	}
	//===========================================================================
}

/// <summary>
/// 宝箱管理
/// </summary>
public class ChestManager {
	//===========================================================================
	private RectTransform parent_rt;// 宝箱の親
	private List<Chest> chest_list;	// 宝箱リスト

	//---------------------------------------------------------------------------
	// インスタンス

	private static ChestManager instance = null;
	
	/// <summary>
	/// インスタンス取得
	/// </summary>
	public static ChestManager Instance {
		get {
			if (instance == null) {
				instance = new ChestManager();
			}
			return instance;
		}
	}
	
	/// <summary>
	/// インスタンス削除
	/// </summary>
	public static void ReleaseInstance()
	{
		if(instance != null){
			instance.Release();	// instance内の解放処理呼び出し（これ忘れないでください）
			instance = null;
		}
	}
	//---------------------------------------------------------------------------
	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(RectTransform i_parent_rt)
	{
		// Destroys any chests left from a previous Init before the list is replaced.
		Release();

		parent_rt = i_parent_rt;
		chest_list = new List<Chest>();	// 宝箱リスト
	}

	/// <summary>
	/// 解放
	/// </summary>
	public void Release()
	{
		ReleaseChestAll();
	}

	/// <summary>
	/// 宝箱情報取得
	/// </summary>
	public Chest FindChest(int wave_no, int idx)
	{
		if(chest_list == null){
			return null;
		}
		foreach(Chest ch in chest_list){
			if(ch != null && ch.wave_no == wave_no && ch.enemy_idx == idx){
				return ch;
			}
		}
		return null;
	}

	/// <summary>
	/// 宝箱作成
	/// </summary>
	public void MakeChest(int wave_no, int i_type, int i_bonus_id, int i_idx, Vector2 pos)
	{
		// 宝箱オブジェクト生成
		GameObject obj = new GameObject();
		obj.name = "chest";
		Chest ch = new Chest();

		ch.rt = obj.AddComponent<RectTransform>();
		ch.rt.anchoredPosition = pos;
		ch.rt.SetParent(parent_rt, false);

		// Imageにスプライトをセットする
		ch.img = obj.AddComponent<Image>();
		// Zero-padded to two digits, so type 3 loads ic_treasure_03; if no sprite loads,
		// Chest.Update keeps the chest hidden.
		string resname = string.Format("images/Defence/Chest/ic_treasure_{0:00}", i_type);
		ch.img.sprite = Resources.Load<Sprite>(resname);

		ch.wave_no = wave_no;
		ch.type = i_type;
		ch.bonus_id = i_bonus_id;
		ch.enemy_idx = i_idx;

		ch.SetVisible(false);	// 表示しない

		chest_list.Add(ch);	// 登録
	}

	/// <summary>
	/// 宝箱削除
	/// </summary>
	public void ReleaseChest(int idx)
	{
		// Removes only the first chest whose enemy index matches, in any wave. The break is needed
		// because the list is changed inside the foreach, which would throw on the next iteration.
		foreach(Chest ch in chest_list){
			if(ch != null && ch.enemy_idx == idx){
				UnityEngine.Object.Destroy(ch.rt.gameObject);	// オブジェクト削除
				chest_list.Remove(ch);
				break;
			}
		}
	}

	/// <summary>
	/// 宝箱削除
	/// </summary>
	public void ReleaseChest(Chest del_ch)
	{
		if(del_ch != null){
			// Only the given chest is removed from the list and destroyed.
			if(chest_list.Remove(del_ch)){
				UnityEngine.Object.Destroy(del_ch.rt.gameObject);	// オブジェクト削除
			}
		}
	}

	/// <summary>
	/// 宝箱削除（すべて）
	/// </summary>
	public void ReleaseChestAll()
	{
		if(chest_list != null){
			foreach(Chest ch in chest_list){
				if(ch != null){
					UnityEngine.Object.Destroy(ch.rt.gameObject);	// オブジェクト削除
				}
			}
			chest_list.Clear();
		}
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		foreach(Chest ch in chest_list){
			if(ch != null){
				ch.Update();
			}
		}
	}

	/// <summary>
	/// 宝箱情報配列取得
	/// </summary>
	public Chest[] GetExistsChestArray()
	{
		// Returns null rather than an empty array when no chests exist, so callers must check for
		// null.
		if(chest_list.Count <= 0){
			return null;
		}
		return chest_list.ToArray();
	}

	/// <summary>
	/// 親Rectの付け替え
	/// </summary>
	public void ChangeParent(Chest ch, RectTransform parent_rt)
	{
		if(ch == null){
			return;
		}
		// The parent is changed without keeping world position, then the saved world position is
		// written back, so the chest stays where it was on screen.
		Vector3 vec = ch.rt.position;
		ch.rt.SetParent(parent_rt, false);
		ch.rt.position = vec;
	}
	//===========================================================================
}
