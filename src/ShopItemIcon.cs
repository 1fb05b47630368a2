/*
 * Drives one shop item's buy button and icon. Initialize fills the texts and sprite, connects the
 * buy button and the icon's own button to two callbacks, and sets the first enabled state. After
 * that, CheckBoostTime runs every frame and enables or disables the buy button from the player's
 * jewels, held items, boost date, area-change slots and BP cap, as read from UserParameter.
 * RewriteButton makes the same kind of check against a given UsrEntry. disableButton can lock the
 * button off, which stops the per-frame checks from changing it.
 */
using UnityEngine;
using System;

using UnityEngine.UI;
using DataBase;
using SE.NetClient;

public class ShopItemIcon : MonoBehaviour {

    public int idx;
	public int shopId;
	public int itemType;
	public int itemId;
	public int sellAmount;
	public int sellNum;
	public int mode;
	public string productId;		//　アイテム購入データベース　オープンキャンペーン専用
	public Text[] textObj;
	public GameObject[] otherObj;
	public buyItem BI;
	public mesItem MI;
	/// <summary>
	/// While true, CheckBoostTime leaves the buy button alone, so a lock set by disableButton
	/// holds.
	/// </summary>
	private bool buttonDisable = false;
	private UsrItem usrItem;

	void Start () {
	}

	void Update () {

		// The button state is checked again each frame, so it follows changes in jewels, items and
		// server time.
		CheckBoostTime();
		
	}

	/// <summary>
	/// sellAmount must be set before this call because it is compared with totalJewel here. The buy
	/// button (otherObj[2]) calls BI, and the whole icon's Button calls MI.
	/// </summary>
	public void Initialize(int totalJewel, string itemName, int amount, string buyAmount, string icon_name, buyItem callback, mesItem callback2 ){
		textObj[0].text = itemName;
		textObj[1].text = buyAmount;
		sellNum = amount;
		var iBtn = otherObj[2].GetComponent<Button>();
		iBtn.onClick.AddListener(OnButtonClick);
		var btn = this.GetComponent<Button>();
		btn.onClick.AddListener(OnButtonClick2);
		BI = callback;
		MI = callback2;
		if ( sellAmount > totalJewel ){
			iBtn.interactable = false;
		}else{
			iBtn.interactable = true;
			CheckBoostTime();
		}

		// The icon sprite is loaded from images/Icon/ plus icon_name and put into otherObj[1].
		string path = "images/Icon/" + icon_name;
		Sprite sprite = Resources.Load<Sprite>(path);
		otherObj[1].GetComponent<UnityEngine.UI.Image>().sprite = sprite;

		buttonDisable = false;
	}

	//　ボタン書き換え
	public void RewriteButton( int totalJewel, UsrEntry usrEntry ){

		// Items with a nonzero mode return before any change. Unlike CheckBoostTime, this ignores
		// the disableButton lock.
		var iBtn = otherObj[2].GetComponent<Button>();
		
		//　使用制限
		if ( mode != 0 ){	return;	}

		//値段と所持ジュエル比較
		if ( sellAmount > totalJewel ){
			iBtn.interactable = false;
			return;
		}

		switch( itemType ) {
			case MstDataDefine.MST_ITEM_CATEGORY_RECAST:
				break;
			case MstDataDefine.MST_ITEM_CATEGORY_SALE:	//　ブースト独自
				{
					//　一日一回
					TimeSpan ts = ServerControl.Instance.ServerTime - usrEntry.boost_start_date_;
					// TimeSpan.Days is truncated, so 23 hours after the boost start still gives 0
					// and keeps the button off.
					if ( ts.Days < 1 ){
					iBtn.interactable = false;
					}else{
					iBtn.interactable = true;
					}
				}
				break;
			case MstDataDefine.MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_BP:
			case MstDataDefine.MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_1BP:
			case MstDataDefine.MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_2BP:
				// The item cannot be bought again while any of the three area-change slots already
				// holds its category.
				if ( ( usrEntry.area_change1_char == itemType ) || 
						(usrEntry.area_change2_char == itemType) || 
						(usrEntry.area_change3_char == itemType) ) {
					iBtn.interactable = false;
				}else{
					iBtn.interactable = true;
				}
				break;
			case MstDataDefine.MST_ITEM_CATEGORY_MAXUP_BP:		// BP最大値をプラス１000
				// Buying is blocked once bp_max reaches 5.
				if ( ( usrEntry.bp_max >= 5 ) ) {
					iBtn.interactable = false;
				}else{
					iBtn.interactable = true;
				}
				break;
			default:
				iBtn.interactable = true;
				break;
		}
	}

	private void CheckBoostTime() {

		TimeSpan ts;
		var iBtn = otherObj[2].GetComponent<Button>();

		//　ボタンにデコレーションがされている場合は書き換えない
		if ( buttonDisable == true ){
			return;
		}
		
		//　使用制限
		if ( mode != 0 ){	return;	}

		var entryData = UserParameter.Instance.GetEntry();
		
		//　値段と所持ジュエル比較
		if ( sellAmount > entryData.social_jewel + entryData.game_jewel ){
			iBtn.interactable = false;
			return;
		}

		switch( itemType ) {
			case MstDataDefine.MST_ITEM_CATEGORY_RECAST:	// 1
				if ( itemId == 1 ){
					usrItem = UserParameter.Instance.GetItemId(itemId);
					// Items 1 and 3 are blocked when the purchase would take the held count above
					// 999, for example 995 held plus 10 sold. Otherwise this case does not change
					// the button.
					if ( ( usrItem != null ) && ( usrItem.item_num + sellNum > 999 ) ) {
						iBtn.interactable = false;
					}
				}
				if ( itemId == 3 ){
					usrItem = UserParameter.Instance.GetItemId(itemId);
					if ( ( usrItem != null ) && ( usrItem.item_num + sellNum > 999 ) ) {
						iBtn.interactable = false;
					}
				}
				break;
			case MstDataDefine.MST_ITEM_CATEGORY_SALE:	// 17 ブースト独自
				ts = ServerControl.Instance.ServerTime - UserParameter.Instance.getBoostDate();
				if ( ts.Days < 1 ){
				iBtn.interactable = false;
				}else{
				iBtn.interactable = true;
				}
				break;
			case MstDataDefine.MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_BP://	18
			case MstDataDefine.MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_1BP://上げ下げ禁止１	19
			case MstDataDefine.MST_ITEM_CATEGORY_CHANGE_BATTLE_KEEP_2BP://上げ下げ禁止２	20
				// The list must have at least three entries, one for each area-change slot
				// checked.
				int[] list = UserParameter.Instance.getAreaChangeChar();
				if ( (list[0] == itemType) || (list[1] == itemType) || (list[2] == itemType) ) {
					iBtn.interactable = false;
				}else{
					iBtn.interactable = true;
				}
				break;
			case MstDataDefine.MST_ITEM_CATEGORY_MAXUP_BP:	//	21 BP最大値をプラス１000
				if ( ( entryData.bp_max >= 5 ) ) {
					iBtn.interactable = false;
				}else{
					iBtn.interactable = true;
				}
				break;
			default:
				iBtn.interactable = true;
				break;
		}
	}

	//　ボタン書き換え無し・可
	public void disableButton ( bool disable ){
		var iBtn = otherObj[2].GetComponent<Button>();
		iBtn.interactable = !disable;
		// Releasing the lock enables the button first and then runs the full check again right
		// away, so it does not stay enabled for an item the player cannot buy.
		buttonDisable = disable;
		if ( !disable ) {
			CheckBoostTime();
		}
	}

	// ボタン押下
	private void OnButtonClick() {
		// Plays the confirm sound and passes shop, item, count and price to the buy callback, if
		// one is set.
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		if (BI != null){
			BI( shopId, itemId, sellNum, sellAmount );
		}
	}

	// ボタン押下
	private void OnButtonClick2() {
		// Same as the buy button, but it calls the second callback given to Initialize.
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		if (MI != null){
			MI( shopId, itemId, sellNum, sellAmount );
		}
	}
}
