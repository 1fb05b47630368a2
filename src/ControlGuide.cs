/*
 * Shows a four-arrow movement guide built from the GuideArrow prefab, which Init instantiates
 * under the given parent. Init links the children named far, front, near and back to direction
 * slots 0–3, then hides the guide. After Play, each Update call steps a frame-counted sequence:
 * show, fade in over 30 frames, hold for about 60 frames, fade out over 30 frames, then hide.
 * IsPlayEnd reports completion once play_seq reaches 99. SetEnable swaps the sprite of one
 * direction's arrow.
 */
using UnityEngine;
using UnityEngine.UI;


public class ControlGuide
{
	private RectTransform					rt;				// 自身のTransform
	/// <summary>
	/// Indexed by direction: 0 is far, 1 is front, 2 is near and 3 is back. A slot stays null when
	/// the prefab has no child with that name.
	/// </summary>
	private RectTransform[]					dir_rt_array;	// 方向矢印

	private Image[]							dir_img_array;	// 方向矢印画像

	private Animator						animator;		// アニメーター

	// 有効かどうか
	private bool[] dir_enabled_array;

	/// <summary>
	/// 0 means idle, and Update does nothing. 1 through 4 are the show, fade-in, hold and fade-out
	/// steps. 99 means finished.
	/// </summary>
	private int								play_seq;
	private int								wait_cnt;

	//////////////////////////////////////////////////////////////////////////////
	// Public
	//////////////////////////////////////////////////////////////////////////////
	// コンストラクタ
	public ControlGuide()
	{}

	// 初期化.
	public void
	Init(RectTransform i_parent_rt)
	{
		this.dir_rt_array	= new RectTransform[4];
		this.dir_img_array	= new Image[4];
		this.dir_enabled_array	= new bool[4];

		// 操作アニメUIプレハブ取得
		GameObject	prefab		= Resources.Load("Prefab/GuideArrow") as GameObject;
		GameObject	obj			= GameObject.Instantiate<GameObject>(prefab);
		this.rt					= obj.GetComponent<RectTransform>();
		this.rt.SetParent(i_parent_rt, false);

		// 各要素
		foreach(RectTransform child_rt in this.rt.GetComponentInChildren<RectTransform>()){
			if(child_rt == null){
				continue;
			}

			if(child_rt.gameObject.name == "far"){
				// 奥
				this.dir_rt_array[0]	= child_rt;
				this.dir_img_array[0]	= child_rt.GetComponent<Image>();
				this.dir_enabled_array[0]	= true;

			}else if(child_rt.gameObject.name == "front"){
				// 手前
				this.dir_rt_array[1]	= child_rt;
				this.dir_img_array[1]	= child_rt.GetComponent<Image>();
				this.dir_enabled_array[1] = true;

			}else if(child_rt.gameObject.name == "near"){
				// 右
				this.dir_rt_array[2]	= child_rt;
				this.dir_img_array[2]	= child_rt.GetComponent<Image>();
				this.dir_enabled_array[2] = true;

			}else if(child_rt.gameObject.name == "back"){
				// 左
				this.dir_rt_array[3]	= child_rt;
				this.dir_img_array[3]	= child_rt.GetComponent<Image>();
				this.dir_enabled_array[3] = true;
			}
		}

		// Starts hidden. Only Update's step 1, reached after Play, makes it visible.
		SetActive(false);
	}
	//-------------------------------------------------------------
	// 更新
	public void
	Update()
	{
		switch(this.play_seq){
			case 0:
				break;
			case 1:
				SetActive(true);
				// Alpha starts at 0 as soon as the guide is shown, so the arrows do not flash
				// fully opaque for a frame.
				SetAlpha(0.0f);
				this.wait_cnt	= 0;
				this.play_seq++;
				 break;
			case 2:
				// フェードイン
				if(this.wait_cnt >= 30){
					this.play_seq++;
					this.wait_cnt = 0;
				}else{
					// 0.033333335 is about 1/30, so alpha climbs from 0 to 29/30 over the 30
					// frames of this step.
					SetAlpha(0.033333335f * this.wait_cnt);
					this.wait_cnt++;
				}
				break;
			case 3:
				// スクロール中止待機
				if(this.wait_cnt > 60){
					this.wait_cnt = 0;
					this.play_seq++;
				}
				this.wait_cnt++;
				break;
			case 4:
				// フェードアウト
				if(this.wait_cnt >= 30){
					// The guide is hidden and play_seq is set to 99. Update then has no matching
					// case and idles, and IsPlayEnd returns true.
					SetActive(false);
					this.play_seq = 99;
					this.wait_cnt = 0;
				}else{
					SetAlpha(1.0f - (0.033333335f * this.wait_cnt));
					this.wait_cnt++;
				}
				break;
		}
	}
	//-------------------------------------------------------------
	// 破棄
	public void
	Release()
	{
		if(this.rt != null){
			GameObject.Destroy(this.rt.gameObject);
			// Nulling rt turns later SetPos, SetActive and Release calls into no-ops.
			this.rt = null;
		}
	}
	//-------------------------------------------------------------
	// 透明度設定.
	private void
	SetAlpha(float value)
	{
		for(int i=0; i < this.dir_img_array.Length; i++){
			if(this.dir_img_array[i] != null){
				Color	col = this.dir_img_array[i].color;
				col.a	= value;
				// Keeps alpha within 0–1 even when value is outside that range.
				if(col.a < 0.0f){
					col.a	= 0.0f;
				}
				if(col.a > 1.0f){
					col.a	= 1.0f;
				}
				this.dir_img_array[i].color = col;
			}
		}
	}


	//-------------------------------------------------------------
	// 方向別有効、無効設定
	// dir_idx	… 方向番号
	public void
	SetEnable(int dir_idx, bool is_on)
	{
		// Indexes outside 0–3, or a slot whose arrow was not found, are ignored.
		if(dir_idx < 0 || 3 < dir_idx){
			return;
		}
		if(this.dir_img_array == null || this.dir_img_array[dir_idx] == null){
			return;
		}

		// Each direction switches between a pair of sprites loaded from Resources, one shown when
		// on and one when off.
		switch(dir_idx){
			case 0:
				// 奥方向なので、その山を表示する
				if(is_on == true){
					// 有効
					this.dir_img_array[dir_idx].sprite 			= Resources.Load<Sprite>("images/Defence/Navi/battle_move_guide_2");
					this.dir_enabled_array[dir_idx]	= true;
				}else{
					// 無効
					this.dir_img_array[dir_idx].sprite			= Resources.Load<Sprite>("images/Defence/Navi/battle_move_guide_3");
					this.dir_enabled_array[dir_idx] = true;
				}
				break;
			case 1:
				// 手前方向なので、その山を表示する
				if(is_on == true){
					// 有効
					this.dir_img_array[dir_idx].sprite 			= Resources.Load<Sprite>("images/Defence/Navi/battle_move_guide_0");
					this.dir_enabled_array[dir_idx]	= true;
				}else{
					// 無効
					this.dir_img_array[dir_idx].sprite			= Resources.Load<Sprite>("images/Defence/Navi/battle_move_guide_1");
					this.dir_enabled_array[dir_idx] = true;
				}
				break;
			case 2:
				// Right方向なので、その山を表示する
				if(is_on == true){
					// 有効
					this.dir_img_array[dir_idx].sprite 			= Resources.Load<Sprite>("images/Defence/Navi/battle_move_guide_4");
					this.dir_enabled_array[dir_idx]	= true;
				}else{
					// 無効
					this.dir_img_array[dir_idx].sprite			= Resources.Load<Sprite>("images/Defence/Navi/battle_move_guide_5");
					this.dir_enabled_array[dir_idx]	= false;
				}
				break;
			case 3:
				// Left方向なので、その山を表示する
				if(is_on == true){
					// 有効
					this.dir_img_array[dir_idx].sprite 			= Resources.Load<Sprite>("images/Defence/Navi/battle_move_guide_6");
					this.dir_enabled_array[dir_idx]	= true;
				}else{
					// 無効
					this.dir_img_array[dir_idx].sprite			= Resources.Load<Sprite>("images/Defence/Navi/battle_move_guide_7");
					this.dir_enabled_array[dir_idx]	= false;
				}
				break;
		}
	}
	//-------------------------------------------------------------
	// 座標設定.
	public void
	SetPos(Vector2 pos)
	{
		if(this.rt != null){
			this.rt.anchoredPosition = pos;
		}
	}
	//-------------------------------------------------------------
	// 表示設定.
	public void
	SetActive(bool is_active)
	{
		if(this.rt != null){
			this.rt.gameObject.SetActive(is_active);
		}
	}
	//-------------------------------------------------------------
	// 演出再生.
	public void
	Play()
	{
		// Restarts the sequence from the show step, even if a run is still in progress or has
		// finished.
		this.play_seq = 1;
		this.wait_cnt = 0;
	}
	//-------------------------------------------------------------
	// 演出再生終了フラグ取得.
	public bool
	IsPlayEnd()
	{
		return (this.play_seq == 99);
	}
}
