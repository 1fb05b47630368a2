/*
 * Builds and drives a speech-balloon UI object attached to a character's RectTransform. Make
 * instantiates the prefab, finds the Timer, DrinkButton, DrinkOff and ADButton children by name,
 * sets up their number fonts and applies the first type. ChangeType first adjusts the requested
 * type to the current drink count with RestoreType. It then swaps the sprite, hides every part,
 * redoes position and size, and shows the balloon again only if it was visible before. Show
 * enables just the parts the current type uses and Hide turns all of them off, so both rely on
 * Make having run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class Balloon {
	/// <summary>
	/// 吹き出しタイプ
	/// </summary>
	public enum BalloonType {
		NONE,
		FEVER,			// フィーバー吹き出し
		SHOW_AD,
		GAGE,			// 回収ボタンのやつ
		RECOVERY_AD,	// 回復アドバルーン合わせ
		RECOVERY_AD_DRINK_OFF,	// 回復アドバルーン + ドリンク（アイテムなし）
		RECOVERY_DRINK,	// ドリンク吹き出し（アイテム所有のみ）
		RECOVERY_DRINK_OFF,	// ドリンク吹き出し（アイテムなし）
	};

	// objects
	private RectTransform parent_rt;
	private GameObject obj;
	private RectTransform rt;
	private Image img;
	private Button btn;		// 回収ボタン用
	
	/* タイマー周りのオブジェクト */
	private RectTransform timer_rt;
	private FontManager timer_fm;
	
	/* ドリンクボタンオブジェクト */
	private RectTransform drink_button_rt;
	private FontManager drink_have_num_fm;
	private Button drink_button;

	/* ドリンクボタンオフオブジェクト */
	private RectTransform drink_off_rt;
	
	/* アドバルーンボタンオブジェクト */
	private RectTransform ad_button_rt;
	private FontManager ad_temotte_num_fm;
	private Button ad_button;

	/// <summary>
	/// Current type. It starts as NONE, the enum's zero value, and ChangeType compares against it
	/// to skip changes that would not alter anything.
	/// </summary>
	private BalloonType btype;
	/// <summary>
	/// Horizontal offset chosen by UpdatePositionSize; UpdateDirection negates it when the parent
	/// is mirrored.
	/// </summary>
	private float offset_x;
	
	/// <summary>
	/// 吹き出しの作成
	/// </summary>
	/// <param name="i_parent">親オブジェクト</param>
	/// <param name="i_type">吹き出しの種類</param>
	public void Make( RectTransform i_parent, BalloonType i_type = BalloonType.NONE ){
		// 値の保存
		parent_rt = i_parent;
		
		// プレハブの取得
		GameObject obj_prefab = (GameObject) Resources.Load( "Prefab/ServentBalloon" );
		// 作成
		obj = GameObject.Instantiate( obj_prefab ) as GameObject;
		rt = obj.GetComponent<RectTransform>();
		img = obj.GetComponent<Image>();
		btn = obj.GetComponent<Button>();
		// The timer font sits on the balloon root itself, not on the Timer child.
		timer_fm = rt.GetComponent<FontManager>();
		// 時刻フォント初期化
		timer_fm.Initialize(5, 32, Vector2.zero, FontManager.DispState.CENTER);

		// 各コンポーネントの取得
		foreach (RectTransform r in rt.GetComponentInChildren<RectTransform>()) {
			if (rt == r) {
				continue;
			}
			else if (r.gameObject.name == "Timer") {
				timer_rt = r;
			}
			else if (r.gameObject.name == "DrinkButton") {
				drink_button_rt = r;
				drink_button = r.GetComponent<Button>();
				// The drink button carries several FontManagers. The one drawing into temotte_num
				// is disabled so that only the have_num count shows.
				foreach(FontManager fm in r.GetComponents<FontManager>()) {
					if (fm.content_obj.name == "temotte_num") {
						fm.enabled = false;
					}
					else if (fm.content_obj.name == "have_num") {
						drink_have_num_fm = fm;
					}
				}
			}
			else if (r.gameObject.name == "DrinkOff") {
				drink_off_rt = r;
			}
			else if (r.gameObject.name == "ADButton") {
				ad_button_rt = r;
				ad_button = r.GetComponent<Button>();
				foreach(FontManager fm in r.GetComponents<FontManager>()) {
					if (fm.content_obj.name == "temotte_num") {
						ad_temotte_num_fm = fm;
					}
				}
			}
		}
		obj.name = "balloon";
		// 親の設定
		rt.SetParent( parent_rt, false );
		
		// 色情報 - 値
		drink_have_num_fm.Initialize (3, 18, Vector2.zero, FontManager.DispState.CENTER);
		drink_have_num_fm.SetFontColor(0);
		// Both counters are filled once here. Later changes need explicit calls to UpdateDrinkNum
		// or UpdateADTemotteNum.
		UpdateDrinkNum ();

		ad_temotte_num_fm.Initialize (1, 18, Vector2.zero, FontManager.DispState.CENTER);
		ad_temotte_num_fm.SetFontColor(0);
		UpdateADTemotteNum (2);
		
		// With the default NONE this returns at once, because btype already holds NONE.
		ChangeType (i_type);
	}

	// タイマー周りの更新 sec秒数で受け取り
	public void UpdateTime( int second ) {
		// タイマー周りで使うオブジェクトがあるかどうか
		if (timer_fm == null) {
			return;
		}
		
		// Minutes and seconds are zero-padded to two digits, so 125 gives "02:05". Minutes are not
		// wrapped into hours, so 3600 gives "60:00".
		timer_fm.SetFigureString(string.Format("{0:00}:{1:00}",second/60, second%60));
	}
	
	/// <summary>
	/// 所有ドリンクの本数分更新
	/// </summary>
	public void UpdateDrinkNum() {
		if (drink_have_num_fm == null) {
			return;
		}
		
		// A missing item record is shown as 0 rather than skipped.
		DataBase.UsrItem drink = UserParameter.Instance.GetItemId (1);
		// ドリンクが所有されていない場合
		if (drink == null) {
			drink_have_num_fm.SetFigureLong (0L);
		}
		else {
			drink_have_num_fm.SetFigureLong (drink.item_num);
		}
	}
	
	public void UpdateADTemotteNum(int num) {
		if (ad_temotte_num_fm == null) {
			return;
		}
		
		ad_temotte_num_fm.SetFigureLong (num);
	}
	
	
	/// <summary>
	/// 吹き出しタイプの取得
	/// </summary>
	/// <returns>The balloon type.</returns>
	public BalloonType GetBalloonType() {
		return btype;
	}
	
	/// <summary>
	/// 全吹き出しタイプの削除
	/// </summary>
	public void Destroy()
	{
		if(obj != null)
		{
			GameObject.Destroy( obj );
		}
	}

	/// <summary>
	/// Maps a requested recovery type to the variant that fits the current drink count; FEVER,
	/// SHOW_AD, GAGE and NONE pass through unchanged. For example, RECOVERY_AD becomes
	/// RECOVERY_DRINK when the record has item_num 3. It becomes RECOVERY_AD_DRINK_OFF when the
	/// record is missing or item_num is 0 or less.
	/// </summary>
	public BalloonType RestoreType(BalloonType i_type) {
		BalloonType ret_type = i_type;

		switch (i_type) {
		case BalloonType.GAGE:
		case BalloonType.FEVER:
		case BalloonType.SHOW_AD:
			break;
		case BalloonType.RECOVERY_AD:
			DataBase.UsrItem drink = UserParameter.Instance.GetItemId(1);
			if (drink == null || drink.item_num <= 0 ) {
				ret_type = BalloonType.RECOVERY_AD_DRINK_OFF;
			}else{
				ret_type = BalloonType.RECOVERY_DRINK;
			}
			break;
		case BalloonType.RECOVERY_AD_DRINK_OFF:
			drink = UserParameter.Instance.GetItemId(1);
			if (drink == null || drink.item_num <= 0 ) {
				ret_type = BalloonType.RECOVERY_AD_DRINK_OFF;
			}else{
				ret_type = BalloonType.RECOVERY_DRINK;
			}
			break;
		// Unlike the AD cases, running out of drinks here falls back to RECOVERY_DRINK_OFF, so the
		// AD button is not brought back.
		case BalloonType.RECOVERY_DRINK:
			drink = UserParameter.Instance.GetItemId(1);
			if (drink == null || drink.item_num <= 0 ) {
				ret_type = BalloonType.RECOVERY_DRINK_OFF;
			}
			break;
			
		case BalloonType.RECOVERY_DRINK_OFF:
			drink = UserParameter.Instance.GetItemId(1);
			if (drink != null && drink.item_num > 0 ) {
				ret_type = BalloonType.RECOVERY_DRINK;
			}
			break;
		}
		return ret_type;
	}

	/// <summary>
	/// 種類の変更
	/// </summary>
	/// <param name="i_type">吹き出しの種類</param>
	public void ChangeType( BalloonType i_type )
	{
		// Adjusting first means a repeated call can still cause a switch when the drink count
		// changed, for example RECOVERY_DRINK turning into RECOVERY_DRINK_OFF.
		i_type = RestoreType (i_type);
		if( btype == i_type )
		{
			return;
		}

		// 自身の表示状態を取得しておく
		bool now_active;
		// Visibility must be read before Hide deactivates the object, otherwise the balloon would
		// never be shown again here.
		if (obj == null || !obj.activeSelf) {
			now_active = false;
		}else{
			now_active = true;
		}
		
		// 情報を変更
		btype = i_type;
		
		// 状態に合わせて変更
		ChangeImage( btype );
		
		// 必ず死亡状態のタイミングで変更するので大丈夫
		Hide();
		
		// アニメーション情報の変更
		UpdatePositionSize();
		
		// 自身が表示状態なら再表示させる
		if( now_active == true )
		{
			Show();
		}
	}
	
	/// <summary>
	/// Reads the field btype, which ChangeType has already set. NONE and unlisted types keep the
	/// current sprite.
	/// </summary>
	private void ChangeImage( BalloonType i_type )
	{
		if( img == null ){ return; }
		string file_name;
		
		switch (btype) {
		case BalloonType.NONE:
			return;
		case BalloonType.FEVER:
			file_name = "images/MainMap/btn_main_fever1";
			break;
		case BalloonType.SHOW_AD:
			file_name = "images/MainMap/btn_main_fever2";
			break;
		case BalloonType.GAGE:
			file_name = "images/MainMap/btn_main_fever3";
			break;
		case BalloonType.RECOVERY_AD:
		case BalloonType.RECOVERY_AD_DRINK_OFF:
			file_name = "images/MainMap/btn_main_genkai_L";
			break;
		case BalloonType.RECOVERY_DRINK:
		case BalloonType.RECOVERY_DRINK_OFF:
			file_name = "images/MainMap/btn_main_genkai_s";
			break;
		default:
			return;
		}
		
		// 画像の反映
		Sprite asset = Resources.Load<Sprite>( file_name );
		img.sprite = asset;
	}
	
	/// <summary>
	/// 吹き出しの表示
	/// </summary>
	public void Show()
	{
		if( obj == null )
		{
			return;
		}
		
		// Returning here keeps the parts as they are. A type change goes through ChangeType, which
		// hides first so this check passes.
		if( obj.activeSelf == true )
		{
			// 表示中だから何もしない
			return;
		}
		
		// 一度非表示に
		Hide();
		
		// Calling Hide first resets every part, so each case only switches on what its type uses.
		// NONE stays hidden.
		if (btype != BalloonType.NONE) {
			// 再表示
			obj.SetActive( true );
		}

		switch (btype) {
		case BalloonType.NONE:
			break;
		case BalloonType.FEVER:
			btn.enabled = true;
			break;
		case BalloonType.SHOW_AD:
			btn.enabled = true;
			break;
		case BalloonType.GAGE:
			// GAGE is the only type that shows the countdown.
			timer_fm.enabled = true;
			timer_rt.gameObject.SetActive( true );
			btn.enabled = true;
			break;
		case BalloonType.RECOVERY_AD:
			drink_button_rt.gameObject.SetActive( true );
			ad_button_rt.gameObject.SetActive( true );
			break;
		case BalloonType.RECOVERY_AD_DRINK_OFF:
			drink_off_rt.gameObject.SetActive( true );
			ad_button_rt.gameObject.SetActive( true );
			break;
		case BalloonType.RECOVERY_DRINK:
			drink_button_rt.gameObject.SetActive( true );
			break;
		case BalloonType.RECOVERY_DRINK_OFF:
			drink_off_rt.gameObject.SetActive( true );
			break;
		}
	}
	
	/// <summary>
	/// 時刻用のオブジェクトの非表示
	/// </summary>
	public void Hide()
	{
		// Every part is used without checks, so this needs a completed Make with all four named
		// children found.
		obj.SetActive( false );
		timer_fm.enabled = false;
		timer_rt.gameObject.SetActive( false );
		drink_button_rt.gameObject.SetActive( false );
		drink_off_rt.gameObject.SetActive( false );
		ad_button_rt.gameObject.SetActive( false );
		btn.enabled = false;
	}
	
	/// <summary>
	/// 向きの変更
	/// </summary>
	public void UpdateDirection()
	{
		if( parent_rt == null ){ return; }
		
		// A negative parent x-scale means the character is mirrored. Flipping the balloon's own
		// x-scale cancels the mirror, and negating the offset keeps it on the right side.
		if( parent_rt.localScale.x < 0 )
		{
			// 右側に見えている
			rt.localScale 		= new Vector2( -1, 1 );
			rt.anchoredPosition = new Vector2( -offset_x, 120 );
		}else{
			rt.localScale 		= Vector2.one;
			rt.anchoredPosition = new Vector2( offset_x, 120 );
		}
	}

	/// <summary>
	/// 初期化時の情報を設定
	/// </summary>
	private void UpdatePositionSize()
	{
		// Also stores offset_x for UpdateDirection. Two-button types get a 256-wide balloon with
		// the drink part moved 60 left to leave room for the AD button. Single-button types are
		// 128 wide with the drink part centred.
		switch (btype) {
		case BalloonType.NONE:
			break;
		case BalloonType.FEVER:
		case BalloonType.SHOW_AD:
		case BalloonType.GAGE:
			offset_x = 50;
			rt.anchoredPosition = new Vector2( offset_x, 160 );
			rt.sizeDelta = new Vector2( 128, 128 );
			break;
		case BalloonType.RECOVERY_AD:
			offset_x = 100;
			rt.anchoredPosition = new Vector2( offset_x, 120 );
			rt.sizeDelta = new Vector2( 256, 128 );
			drink_button_rt.anchoredPosition = new Vector2( -60, 0 );
			break;
		case BalloonType.RECOVERY_AD_DRINK_OFF:
			offset_x = 100;
			rt.anchoredPosition = new Vector2( offset_x, 120 );
			rt.sizeDelta = new Vector2( 256, 128 );
			drink_off_rt.anchoredPosition = new Vector2( -60, 0 );
			break;
		case BalloonType.RECOVERY_DRINK:
			offset_x = 50;
			rt.anchoredPosition = new Vector2( offset_x, 120 );
			rt.sizeDelta = new Vector2( 128, 128 );
			drink_button_rt.anchoredPosition = new Vector2( 0, 0 );
			break;
		case BalloonType.RECOVERY_DRINK_OFF:
			offset_x = 50;
			rt.anchoredPosition = new Vector2( offset_x, 120 );
			rt.sizeDelta = new Vector2( 128, 128 );
			drink_off_rt.anchoredPosition = new Vector2( 0, 0 );
			break;
		}
	}
	
	
	/// <summary>
	/// 各Button別リスナー関連
	/// 	ボタンタップで入ってくる関数指定
	/// </summary>
	
	/// <summary>
	/// ボタンのリスナーの設定
	/// </summary>
	/// <param name="func">Func.</param>
	public void SetPanelButtonListener( UnityEngine.Events.UnityAction func ){
		// Each call adds another listener rather than replacing the old one, so registering the
		// same callback twice makes it run twice per tap.
		if( btn == null ){ 
			return;
		}
		btn.onClick.AddListener( func );
	}
	/// <summary>
	/// The drink and AD buttons add listeners the same way. If the button was not found, the
	/// callback is silently dropped.
	/// </summary>
	public void SetDrinkButtonListener( UnityEngine.Events.UnityAction func ){
		if( drink_button == null ){ 
			return;
		}
		drink_button.onClick.AddListener( func );
	}
	
	public void SetADButtonListener( UnityEngine.Events.UnityAction func ){
		if( ad_button == null ){ 
			return;
		}
		ad_button.onClick.AddListener( func );
	}
}
