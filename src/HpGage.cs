/*
 * Places an HP bar from the HpGage prefab under a parent and slides its inner "gage" child
 * sideways to show the remaining fraction of max_hp. The bar starts off-screen and inactive, and
 * SetPos does nothing until SetActive(true). It therefore appears only after being activated and
 * then positioned.
 */
using UnityEngine;
using UnityEngine.UI;

public class HpGage
{
	//-------------------------
	// 初期化
	public void Init(RectTransform parent_rt, float i_max_hp)
	{
		max_hp = i_max_hp;
		hp = max_hp;

		// Prefabからキャラのオブジェクトを生成
		GameObject prefab = Resources.Load( "Prefab/HpGage" ) as GameObject;
		GameObject obj = GameObject.Instantiate( prefab );

		rt = obj.GetComponent<RectTransform>();

		// Parentを設定
		rt.SetParent( parent_rt, false );

		RectTransform[] rt_list = rt.GetComponentsInChildren<RectTransform>();
		// Takes the first descendant named gage; SetHp and ChangeImage depend on finding it.
		foreach (RectTransform child_rt in rt_list) {
			if (child_rt.gameObject.name == "gage") {
				gage_rt = child_rt;
				gage_img = child_rt.GetComponent<Image>();
				break;
			}
		}

		init_pos = gage_rt.anchoredPosition;

		//最初は見えない位置に置いておく
		rt.anchoredPosition = new Vector2(-1000, -1000);

		SetActive(false);
	}

	//-------------------------
	// 解放処理
	public void Release( )
	{
		if( rt != null ) {
			GameObject.Destroy( rt.gameObject );
			rt = null;
		}
	}

	//-------------------------
	// 外部呼出し用関数
	public RectTransform GetTransform()
	{
		return rt;
	}

	public void SetActive( bool is_active )
	{
		rt.gameObject.SetActive(is_active);
	}

	//Hpゲージの表示オフセット位置を設定
	public void SetOffsetPos(Vector2 pos)
	{
		offset_pos = pos;
	}

	public void SetPos(Vector2 pos)
	{
		if( rt != null && rt.gameObject.activeSelf ) {
			rt.anchoredPosition = pos + offset_pos;
		}
	}

	public void SetHp(float i_hp)
	{
		hp = i_hp;
		if (hp <= 0) {
			hp = 0;
		}

		// The bar shifts left by its missing share. For width 200, max 100 and hp 25, X is -150
		// from init_pos; full hp leaves it at init_pos.
		gage_rt.anchoredPosition = new Vector2(-(gage_rt.sizeDelta.x - hp / max_hp * gage_rt.sizeDelta.x) + init_pos.x, init_pos.y);
	}

	public void SetScale( Vector2 scale )
	{
		rt.localScale = scale;
	}

	private void ChangeImage( bool is_ok )
	{
		// is_ok picks the gr sprite; otherwise the rd sprite is used.
		var imageAssetName = string.Format( "images/Defence/Navi/hp_gauge_{0}", is_ok ? "gr" : "rd" );
		var imageSprite = Resources.Load<Sprite>( imageAssetName );

		this.gage_img.sprite = imageSprite;
	}

	// ゲージサイズ
	float max_hp;
	float hp;

	// root RectTransform
	RectTransform rt;

	RectTransform gage_rt;
	Image gage_img;

	Vector2 init_pos;
	Vector2 offset_pos;
}
