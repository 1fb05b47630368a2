using UnityEngine;
using UnityEngine.UI;
using DataBase;

/// <summary>
/// ジュエルショップ: the jewel packs sold for money (Parameter's social-money shop), one ShopItemIcon
/// each under the "Content" child. A pressed buy button goes to the caller's buyItem with the pack's
/// social_money_shop_id; the "BackButton" child closes the window.
/// </summary>
public class JewelShop : MonoBehaviour {
	private const string PREFAB_PATH = "Prefab/ShopItemIcon";
	private const float ITEM_HEIGHT = 120.0f;	// 商品の縦の間隔

	private GameObject prefab_resource = null;

	/// <summary>
	/// Opens the window with the packs. They are bought with money, not jewels, so the icons are
	/// built with mode 1, which leaves their buttons out of the jewel and limit checks.
	/// </summary>
	public void Initialize(UsrEntry usrEntry, buyItem callback) {
		gameObject.SetActive(true);
		Transform content = transform.Find("Content");
		foreach (Transform child in content) {
			Destroy(child.gameObject);
		}
		if (prefab_resource == null) {
			prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
		}

		int idx = 0;
		foreach (MstSocialMoneyShop shop in Parameter.Instance.GetSocialMoneyShopAll()) {
			GameObject obj = Instantiate(prefab_resource);
			obj.transform.SetParent(content, false);
			obj.name = string.Format("item_{0:000}", shop.social_money_shop_id);
			obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -ITEM_HEIGHT * idx);
			ShopItemIcon icon = obj.GetComponent<ShopItemIcon>();
			icon.idx = idx;
			icon.shopId = shop.social_money_shop_id;
			icon.productId = shop.product_id;
			icon.mode = 1;
			icon.Initialize(usrEntry.social_jewel + usrEntry.game_jewel, shop.context2, 0, string.Empty, "ic_jewel_64", callback, null);
			idx++;
		}

		Button back = transform.Find("BackButton").GetComponent<Button>();
		back.onClick.RemoveAllListeners();
		back.onClick.AddListener(OnBackButtonClick);
	}

	/// <summary>
	/// Holds every button (true) while a purchase is asked about, or lets them go again (false).
	/// </summary>
	public void ButtonDisable(bool disable) {
		foreach (Transform child in transform.Find("Content")) {
			ShopItemIcon icon = child.GetComponent<ShopItemIcon>();
			if (icon != null) {
				icon.disableButton(disable);
			}
		}
		transform.Find("BackButton").GetComponent<Button>().interactable = !disable;
	}

	/// <summary>
	/// False once the window has been closed.
	/// </summary>
	public bool IsActiveAndEnabled() {
		return enabled && gameObject.activeInHierarchy;
	}

	private void OnBackButtonClick() {
		SoundManager.Instance.playSE(SoundDefine.SE_OK);
		gameObject.SetActive(false);
	}
}
