/*
 * Shows the items won from a stage as a scrolling list panel that scales in, waits for the OK
 * button, then scales out. makeItemList instantiates the prefab and calls Initialize, which
 * creates one ResultGetItemIcon per entry under contentObj, lays the entries out with
 * UpdateScrollContentSize and enters GET_ITEM_LIST_IN. Update then animates the panel through
 * unitMoveObject, and configMask stays active while the panel is up. BattleResultReward sends the
 * stage result with itemList to the server, and its callbacks set the connection flags and move
 * the state into the scale-out steps.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using DataBase;

using SE.NetClient;
using SE.Utility;

public class GetItemList : MonoBehaviour
{
	private const int MOVE_TIME = 10;

	public enum State {
		NONE = 0,
		GET_ITEM,

		GET_ITEM_LIST_IN,
		GET_ITEM_LIST_IN_WAIT,

		GET_ITEM_LIST_OUT,
		GET_ITEM_LIST_OUT_BEFORE_WAIT,
		GET_ITEM_LIST_OUT_WAIT,
		GET_ITEM_LIST_OUT2,
		
		END,
	}
	private State state;
	/// <summary>
	/// GET_ITEM_LIST_OUT_WAIT lands on this state after scaling out; OkButton sets it to END.
	/// </summary>
	private State nextState;
	
	private const int SUB_OBJ_MINE = 0;
	public GameObject[]		subObj;
	public GameObject       contentObj;
	private GameObject configMask;
	
	private GameObject prefab_resource;
	
	private SE.Utility.GetItemData[] getItem;
	private int getItemCount;
	
	private Rect padding;
	/// <summary>
	/// Padding holds the fixed margins set in Initialize; padding is the working copy that
	/// UpdateScrollContentSize reads.
	/// </summary>
	private Rect Padding;
	private float content_width;
	private float content_height;
	private float padding_content_height;
	private Vector2 iconSize;
	
	private int mapId;
	private int stageId;
	private DB_Result    battleResult_res;
	private DataBase.BattleResultItem_Res battleResultItem_Res;
	private MstBattleStage mstBattleStage;
	private MstBattleStage[] mstBattleStageAll;
	private MstBonus mstBonus;
	private int bonusId;

	/// <summary>
	/// Read through IsConnect, IsError and GetErrorCode; written by Start and by
	/// BattleResultReward's callbacks.
	/// </summary>
	private bool is_connect;
	private bool is_error;
	private int error_ret_code;

	private MovePosition unitMoveObject = new MovePosition();
	
	/// <summary>
	/// Sent with BattleResult and emptied in GET_ITEM_LIST_OUT.
	/// </summary>
	private Dictionary<string, string> itemList = new Dictionary<string, string>();


	public bool IsConnect()
	{
		return is_connect;
	}
	public bool IsError()
	{
		return is_error;
	}
	public int GetErrorCode()
	{
		return error_ret_code;
	}

//	=========================================================================
//	Initialize method
//	=========================================================================
	public static GetItemList makeItemList(Transform t_parent, SE.Utility.GetItemData[] getItem, int getItemCount, int map_id, int stage_id, GameObject config_mask)
	{
		GameObject prefab_resource = Resources.Load("Prefab/GetItemList") as GameObject;
		GameObject instance_ins = (GameObject)Instantiate(prefab_resource);
		GetItemList sys_use = instance_ins.GetComponent<GetItemList> ();
		instance_ins.transform.SetParent (t_parent, false);
		sys_use.Initialize( t_parent, getItem, getItemCount, map_id, stage_id, config_mask );
		return sys_use;
	}

//	=========================================================================
//	MonoBehaviour method
//	=========================================================================
	// Use this for initialization
	private bool firstFlag = true;
	void Start()
	{
		// Start runs after Initialize, which makeItemList calls directly, and before the first
		// Update; Initialize does not touch these flags.
		is_connect = false;
		is_error = false;
		error_ret_code = 0;
	}
	
	// Update is called once per frame
	void Update()
	{
		switch( state )
		{
		// Idles until OkButton moves the state on.
		case State.GET_ITEM:
			break;
			
		case State.GET_ITEM_LIST_IN:
			// Grows the panel from scale 0 to 1 and shows configMask for as long as the list is
			// up.
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero( MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_MINE], new Vector2( 0, 0 ), new Vector2( 1, 1 ), MOVE_TIME);
			configMask.SetActive( true );
			state = State.GET_ITEM_LIST_IN_WAIT;
			break;
		case State.GET_ITEM_LIST_IN_WAIT:
			if(unitMoveObject.IsMoveEnd()) {
				state = State.GET_ITEM;
			}else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.GET_ITEM_LIST_OUT:
			// Clears the pending items, then scales out on the next frame.
			itemList.Clear();
			state = State.GET_ITEM_LIST_OUT2;
			break;
		case State.GET_ITEM_LIST_OUT_BEFORE_WAIT:
			break;
		case State.GET_ITEM_LIST_OUT2:
			// Shrinks the panel from 1 back to 0; the server success callback also jumps straight
			// here.
			unitMoveObject.SetMoveValueForGameObjectScale( MovePosition.MoveState.MoveLinier, subObj[SUB_OBJ_MINE], new Vector2(1,  1 ), new Vector2( 0, 0 ), MOVE_TIME);
			state = State.GET_ITEM_LIST_OUT_WAIT;
			break;
		case State.GET_ITEM_LIST_OUT_WAIT:
			if(unitMoveObject.IsMoveEnd()) {
				// Only END hides configMask, so any other nextState leaves the mask up.
				state = nextState;
				if( state == State.END ) {
					configMask.SetActive( false );
				}
			}else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
			
		}
	}
	
	public void Initialize(Transform t_parent, SE.Utility.GetItemData[] get_item, int get_item_count, int map_id, int stage_id, GameObject config_mask)
	{
		getItem = get_item;
		getItemCount = get_item_count;
		configMask = config_mask;
		
		mapId = map_id;
		stageId = stage_id;
		mstBattleStageAll = Parameter.Instance.GetBattleStageByMapIdAll( mapId );
		subObj[SUB_OBJ_MINE].GetComponent<RectTransform>().localScale = new Vector2( 0, 0);
		// Rect.Set takes x, y, width and height, giving xMin 0, yMin 10 and yMax 20, which serve
		// as the left, top and bottom margins.
		Padding.Set(0, 10, 10, 10);
		iconSize.x = 380;
		iconSize.y = 80;
		// getItemCount, not getItem.Length, bounds the loop, so it must not exceed the array's
		// length.
		for( int i=0; i<getItemCount; i++) {
			MakeOneItem( i, getItem[i] );
		}
		UpdateScrollContentSize();
		
		state = State.GET_ITEM_LIST_IN;
	}
	
	// Release the resources
	public void Release()
	{
		RemoveGetItemIconAll();
		prefab_resource = null;
	}
	
	public void RemoveGetItemIconAll()
	{
		if( contentObj != null ) {
			foreach( Transform my_transform in contentObj.transform ) {
				// Destroy takes effect at the end of the frame, so the children still appear under
				// contentObj.transform until then.
				Destroy(my_transform.gameObject);
			}
		}
	}
	
	GameObject MakeOneItem( int idx, SE.Utility.GetItemData itemData )
	{
		if( prefab_resource == null ) {
			prefab_resource = Resources.Load( "Prefab/ResultGetItemIcon" ) as GameObject;
		}
		GameObject tem = (GameObject)Instantiate(prefab_resource);
		tem.transform.SetParent( contentObj.transform, false );
		// Named by the data's own idx padded to six digits, while the component's idx is the list
		// position used for layout.
		tem.name = string.Format( "icon_{0:000000}", itemData.idx );
		tem.GetComponent<ResultGetItemIcon>().idx = idx;
		tem.GetComponent<ResultGetItemIcon>().treasure_type = itemData.treasure_type;
		tem.GetComponent<ResultGetItemIcon>().item_type = itemData.item_type;
		tem.GetComponent<ResultGetItemIcon>().item_id = itemData.item_id;
		tem.GetComponent<ResultGetItemIcon>().item_num = itemData.item_num;
		// The fields must be set before Initialize, which reads them to choose sprites and text.
		tem.GetComponent<ResultGetItemIcon>().Initialize();
		
		return tem;
	}

	public void UpdateScrollContentSize() {
		Vector3 pos = Vector3.zero;
		
		int nList = 0;
		padding = Padding;
		padding_content_height = 10;
		content_width = iconSize.x;
		content_height = iconSize.y;
		
		// Places each child by its stored idx rather than by enumeration order; every child must
		// carry a ResultGetItemIcon.
		foreach( Transform my_transform in contentObj.transform ) {
			ResultGetItemIcon button = my_transform.GetComponent<ResultGetItemIcon>();
			int idx = button.idx;
			pos.x = padding.xMin + content_width / 2;
			// Rows are 80 tall with 10 between them: idx 0 centres at y = -10 - 40 = -50 and idx 2
			// at -10 - 40 - 160 - 20 = -230, while x is always 0 + 190.
			pos.y = -padding.yMin + -(content_height / 2) + -(idx * content_height);
			if ( idx > 0 ) {
				pos.y -= idx * padding_content_height;
			}
			my_transform.GetComponent<RectTransform>().anchoredPosition = pos;
			nList++;
		}
		Vector2 size = contentObj.GetComponent<RectTransform>().sizeDelta;
		size.x = padding.xMin; 
		// Height is the top margin plus the rows and the gaps between them plus the bottom margin:
		// for 3 rows, 10 + 270 - 10 + 20 = 290. Width is set to the left margin, 0.
		size.y = padding.yMin + (nList) * (content_height + padding_content_height) - padding_content_height + padding.yMax;
		contentObj.GetComponent<RectTransform>().sizeDelta = size;
		pos = contentObj.GetComponent<RectTransform>().anchoredPosition;
		// Shifts the content down by half its height, -145 for 3 rows.
		pos.y = -size.y / 2;
		contentObj.GetComponent<RectTransform>().anchoredPosition = pos;
	}

	public bool IsActiveAndEnabled()
	{
		if( state == State.END ) {
			return false;
		}
		return true;
	}

	public void OkButton()
	{
		// Ignored outside GET_ITEM, so presses while the panel animates or after it closes do
		// nothing.
		if( state == State.GET_ITEM ) {
			SoundManager.Instance.playSE (SoundDefine.SE_OK);
			state = State.GET_ITEM_LIST_OUT;
			nextState = State.END;
		}
	}

	void BattleResultReward()
	{
		is_connect = true;
		is_error = false;

		// On error, logs, records rc (or -1 when no result came back), marks the error and goes to
		// GET_ITEM_LIST_OUT to close the panel.
		ServerControl.Instance.SetErrorCallBack(
			(DB_Result res) => {
				if (res == null) {
					Debug.Log( ToString() + " : rc-1" );
					state = State.GET_ITEM_LIST_OUT;
				}else{
					Debug.Log( ToString() + " : rc" + res.rc + " " + res.err );
					state = State.GET_ITEM_LIST_OUT;
				}
				is_connect = false;
				is_error = true;
				error_ret_code = (res != null) ? res.rc : -1;
			}
		);
		ServerControl.Instance.BattleResult( mapId, stageId, itemList, null, (jsonStr) => {
			Debug.Log( "jsonStrSetPlayerAndEntry" + jsonStr );
			battleResult_res = Json.Deserialize<DB_Result>(jsonStr);
			UsrEntry tmpEntry = UserParameter.Instance.GetEntry();
			
			battleResultItem_Res = Json.Deserialize<DataBase.BattleResultItem_Res>(jsonStr);
			// Copies currencies from the first user entry only when the list exists and that
			// entry's user_id is nonzero.
			if ( battleResultItem_Res.usr_entry != null && battleResultItem_Res.usr_entry[0].user_id != 0 ) {
				tmpEntry.social_jewel	= battleResultItem_Res.usr_entry[0].social_jewel;
				tmpEntry.game_jewel		= battleResultItem_Res.usr_entry[0].game_jewel;
				tmpEntry.game_orb		= battleResultItem_Res.usr_entry[0].game_orb;
				tmpEntry.game_material	= battleResultItem_Res.usr_entry[0].game_material;
				UserParameter.Instance.SetEntry(tmpEntry);
			}
			// The map and item lists are applied only when they are non-empty.
			if ( battleResultItem_Res.battle_map_list != null && battleResultItem_Res.battle_map_list.GetLength(0) != 0) {
				UserParameter.Instance.SetAndUpdateBattleMap2(battleResultItem_Res.battle_map_list);
			}
			if ( battleResultItem_Res.item_list != null && battleResultItem_Res.item_list.GetLength(0) != 0) {
				UserParameter.Instance.SetItem(battleResultItem_Res.item_list);
			}
			
			// Success skips GET_ITEM_LIST_OUT and goes straight to scaling out, then unregisters
			// the error callback and reports connected with no error.
			state = State.GET_ITEM_LIST_OUT2;
			ServerControl.Instance.SetErrorCallBack( null );
			is_connect = true;
			is_error = false;
			error_ret_code = 0;
		}
		);
		
	}
}
