using UnityEngine;

/// <summary>
/// Base for tappable units; the hit area is the axis-aligned box between two child markers.
/// </summary>
public class TapObject{
	protected Vector2[] hit_dot;
	protected RectTransform[] hit_dot_objects;

	private string key_name;
	private int tag;

	public TapObject(){
	}

	/// <summary>
	/// キー名の取得
	/// </summary>
	/// <returns>キー名を返す</returns>
	public virtual string GetKeyName(){
		return "none";
	}
	/// <summary>
	/// タグの設定
	/// </summary>
	/// <param name="i_tag">タグ</param>
	protected virtual void SetTag(int i_tag){
		this.tag = i_tag;
	}
	/// <summary>
	/// タグの取得
	/// </summary>
	/// <returns>タグを返す</returns>
	public int GetTag(){
		return this.tag;
	}

	/// <summary>
	/// 当たり判定の作成
	/// </summary>
	/// <param name="parent_rt">RectTransform</param>
	/// <param name="left_bottom">当たり判定左下</param>
	/// <param name="right_top">当たり判定右上</param>
	protected void MakeHitDots(RectTransform parent_rt, Vector2 left_bottom, Vector2 right_top){
		// hit_dot itself is never allocated here; a subclass must create it before calling this or
		// the writes below throw.
		this.hit_dot_objects = new RectTransform[2];

		for(int i = 0;i < 2;i++){
			//!< 確認用オブジェクト作成
			GameObject hitDotObject = new GameObject();
			this.hit_dot_objects[i] = hitDotObject.AddComponent<RectTransform>();
			hitDotObject.name = string.Format("dot{0}", i + 1);
			this.hit_dot_objects[i].SetParent(parent_rt, false);
			this.hit_dot_objects[i].sizeDelta = new Vector2(5f, 5f);
			// Anchored at the bottom centre of the parent, so hit offsets are relative to that
			// point.
			this.hit_dot_objects[i].anchorMin = new Vector2(0.5f, 0f);
			this.hit_dot_objects[i].anchorMax = new Vector2(0.5f, 0f);

			if(i == 0){
				this.hit_dot[0] = left_bottom;
				this.hit_dot_objects[i].anchoredPosition = this.hit_dot[0];
			}else if(i == 1){
				this.hit_dot[1] = right_top;
				this.hit_dot_objects[i].anchoredPosition = this.hit_dot[1];
			}

		}
	}

	/// <summary>
	/// 当たり判定
	/// </summary>
	/// <returns>当たった場合trueを返す</returns>
	/// <param name="world_point">判定対象座標</param>
	public virtual bool IsHit(Vector2 world_point){
		if(this.hit_dot_objects == null){
			return false;
		}

		if(this.hit_dot_objects[0] == null || this.hit_dot_objects[1] == null){
			return false;
		}

		// Works in world space, so the box follows the parent's movement and scale; dot 0 must be
		// lower left of dot 1 or nothing hits.
		if((this.hit_dot_objects[0].position.x <= world_point.x && world_point.x <= this.hit_dot_objects[1].position.x)	//!< x方向あたり
			&& (this.hit_dot_objects[0].position.y <= world_point.y && world_point.y <= this.hit_dot_objects[1].position.y)){	//!< y方向あたり
			//!< 当たっているとき
			return true;
		}else{
			return false;
		}
	}

	/// <summary>
	/// 当たり判定の方向変更
	/// </summary>
	/// <param name="is_init_dir">初期方向か</param>
	protected void ChangeHitDotDirectionX(bool is_init_dir)
	{
		if (this.hit_dot_objects != null) {
			if(is_init_dir){
				this.hit_dot_objects [0].anchoredPosition = this.hit_dot [0];
				this.hit_dot_objects [1].anchoredPosition = this.hit_dot [1];
			}else{
				// The parent is mirrored too (ChangeDirection flips its x scale), so negated x keeps
				// dot 0 at the lower left in world space.
				this.hit_dot_objects [0].anchoredPosition = new Vector2( -this.hit_dot [0].x, this.hit_dot [0].y);
				this.hit_dot_objects [1].anchoredPosition = new Vector2( -this.hit_dot [1].x, this.hit_dot [1].y);
			}
		}
	}
}
