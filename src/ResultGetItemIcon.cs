/*
 * Fills one row of the item result list. GetItemList sets the public fields and then calls
 * Initialize. Initialize sets the treasure sprite, shows an item icon chosen by item type and id
 * where one matches, and writes the item name and count.
 */
using UnityEngine;
using UnityEngine.UI;


public class ResultGetItemIcon : MonoBehaviour
{
	private const int SUB_OBJ_MINE     = 0;
	private const int SUB_OBJ_TREASURE = 1;
	private const int SUB_OBJ_ITEM_NAME= 2;
	private const int SUB_OBJ_ITEM_NUM = 4;
	private const int SUB_OBJ_ITEM = 5;
	private const int SUB_OBJ_MAX      = 6;

	/// <summary>
	/// The row's list position, which GetItemList.UpdateScrollContentSize uses to place the row.
	/// </summary>
	public int idx;
	public int treasure_type;
	public int item_type ;
	public int item_id ;
	public int item_num ;
	public Sprite[]				itemSprite;
	public GameObject[]		subObj;
	
//	=========================================================================
//	MonoBehaviour method
//	=========================================================================

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}
		
	public void Initialize()
	{
		// treasure_type indexes itemSprite directly and must lie within it.
		Sprite sp = itemSprite[ treasure_type ];
		subObj[SUB_OBJ_TREASURE].GetComponent<UnityEngine.UI.Image>().sprite = sp;
		// Hidden by default and shown only for the item types and recovery ids matched below; any
		// other item shows no icon.
		subObj[SUB_OBJ_ITEM].SetActive(false);
		
		if (item_type == (int)SE.Item.ItemType.RECOVERY_ITEM) {
			// A RECOVERY_ITEM with an id other than these three keeps the icon hidden.
			if (item_id == (int)SE.Item.ItemId.RECOVERY_ITEM_ETHER) {
				string str = string.Format ("images/Icon/ic_item_ether1");
				Texture2D item_icon = Resources.Load (str) as Texture2D;
				// Each matched case loads a texture from Resources and wraps the whole texture in
				// a new Sprite pivoted at its centre.
				sp = Sprite.Create (item_icon, new Rect (0, 0, item_icon.width, item_icon.height), new Vector2 (0.5f, 0.5f));
				subObj[SUB_OBJ_ITEM].GetComponent<UnityEngine.UI.Image> ().sprite = sp;
				subObj[SUB_OBJ_ITEM].SetActive (true);
			} else if (item_id == (int)SE.Item.ItemId.RECOVERY_ITEM_STAMINA_TICKET) {
				string str = string.Format ("images/Icon/ic_rouletteticket");
				Texture2D item_icon = Resources.Load (str) as Texture2D;
				sp = Sprite.Create (item_icon, new Rect (0, 0, item_icon.width, item_icon.height), new Vector2 (0.5f, 0.5f));
				subObj[SUB_OBJ_ITEM].GetComponent<UnityEngine.UI.Image> ().sprite = sp;
				subObj[SUB_OBJ_ITEM].SetActive (true);
			} else if (item_id == (int)SE.Item.ItemId.RECOVERY_ITEM_AP) {
				string str = string.Format ("images/Icon/ic_apdrink1");
				Texture2D item_icon = Resources.Load (str) as Texture2D;
				sp = Sprite.Create (item_icon, new Rect (0, 0, item_icon.width, item_icon.height), new Vector2 (0.5f, 0.5f));
				subObj[SUB_OBJ_ITEM].GetComponent<UnityEngine.UI.Image> ().sprite = sp;
				subObj[SUB_OBJ_ITEM].SetActive (true);
			}
		}else if (item_type == (int)SE.Item.ItemType.PART_WATER) {
			string str = string.Format("images/Icon/ic_jewel_64");
			Texture2D item_icon = Resources.Load(str) as Texture2D;
			sp = Sprite.Create(item_icon, new Rect(0, 0, item_icon.width, item_icon.height), new Vector2(0.5f, 0.5f));
			subObj[SUB_OBJ_ITEM].GetComponent<UnityEngine.UI.Image>().sprite = sp;
			subObj[SUB_OBJ_ITEM].SetActive(true);
		}else if (item_type == (int)SE.Item.ItemType.CHIP_SPIRIT) {
			string str = string.Format("images/Icon/ic_sizai_64");
			Texture2D item_icon = Resources.Load(str) as Texture2D;
			sp = Sprite.Create(item_icon, new Rect(0, 0, item_icon.width, item_icon.height), new Vector2(0.5f, 0.5f));
			subObj[SUB_OBJ_ITEM].GetComponent<UnityEngine.UI.Image>().sprite = sp;
			subObj[SUB_OBJ_ITEM].SetActive(true);
		}else if (item_type == (int)SE.Item.ItemType.MAIN_GEM) {
			string str = string.Format("images/Icon/ic_aube_key_64");
			Texture2D item_icon = Resources.Load(str) as Texture2D;
			sp = Sprite.Create(item_icon, new Rect(0, 0, item_icon.width, item_icon.height), new Vector2(0.5f, 0.5f));
			subObj[SUB_OBJ_ITEM].GetComponent<UnityEngine.UI.Image>().sprite = sp;
			subObj[SUB_OBJ_ITEM].SetActive(true);
		}
		// The name comes from a lookup by type and id whichever branch ran, and the count is
		// printed as a plain integer.
		subObj[SUB_OBJ_ITEM_NAME].GetComponent<UnityEngine.UI.Text>().text = SE.Utility.mstBonusUtil.getBonusStringByItemType( item_type, item_id );
		subObj[SUB_OBJ_ITEM_NUM].GetComponent<UnityEngine.UI.Text>().text = item_num.ToString();
	}
}
