/*
 * Shows player icons in a grid inside a content object, lays them out by index and column count,
 * scrolls the grid sideways four icons at a time with left and right buttons, and can start
 * dragging an icon onto registered drop areas. Icons are built by SetMakeServentIcon, which calls
 * MakeServentIcon and then UpdateScrollContentSize; that layout pass also fills the table of
 * scroll targets. Update runs a small state machine that does nothing until Initialize moves it
 * out of SCENE_END. From NONE it checks for a mouse press to start a drag, and from the scroll
 * states it animates the content through a shared MovePosition object. The scroll button handlers
 * only set a target index and a state, and Update then runs the move.
 */
using UnityEngine;

using DataBase;
using SE.Utility;
using SE.NetClient;

public class ServentScrollView : MonoBehaviour {

	/// <summary>
	/// Update steps through these states. SCENE_END means nothing runs, NONE waits for clicks or
	/// drags, SCROLL_LEFT and SCROLL_RIGHT start a move, and SCROLL_WAIT runs that move until it
	/// ends.
	/// </summary>
	private enum State {
		NONE,
		SCROLL_LEFT,
		SCROLL_RIGHT,
		SCROLL_WAIT,
		SCENE_END,
	};
	private State	state;
	public GameObject content_obj;
	public Canvas rootCanvas;
	/// <summary>
	/// Update, setScrollControll and the position getters index this array. Elements 0 and 1 are
	/// the corner markers read by GetLUPos and GetRDPos, 2 is the left scroll button and 3 is the
	/// right one.
	/// </summary>
	public GameObject[] partsObj;
	public GameObject scrollViewObj;
	private const string PREFAB_PATH = "Prefab/ServentIcon";
	private const string PREFAB_PATH2 = "Prefab/Formation";
	private const string PREFAB_PATH3 = "Prefab/UNIT_";
	private const string PREFAB_PATH4 = "Prefab/new";
	private GameObject prefab_resource = null;
	private GameObject prefab_resource2 = null;
	/// <summary>
	/// Holds one cached prefab per formation number, indexed by formId - 1, so formId must be 1 to
	/// 4.
	/// </summary>
	private	GameObject[] prefab_resource3 = new GameObject[4];
	private GameObject prefab_resource4 = null;
	private GameObject prefab_resource5 = null;
	private ServentContent.ContentClick content_click_listener = null;
    private Rect padding;	// Contend は rect で 
    private Rect Padding;	// Contend は rect で 
	private float	content_width;
	private float	content_height;
	private float	padding_content_width;
	private float	padding_content_height;
    private Vector2 iconSize;
	/// <summary>
	/// Number of icons per row in the layout. An icon's column is idx % column and its row is idx /
	/// column.
	/// </summary>
	private int		column = 4;
	public	int		playerId;

	public delegate void ServentRecovery(int player_id); 

	private bool			DragDropFlag;
	private bool			FormIconFlag;
	private GameObject		DragDropObj;
	private GameObject		selectObject;
	/// <summary>
	/// Set only in the frame in which a drag copy is made. Each Update in the NONE state clears it
	/// first, so getSelectObj returns the copy only until the next such Update.
	/// </summary>
	private bool			MakeSelectObjFlag;
    /// <summary>
    /// Index of the first icon in view. It moves in steps of four and is compared with scrollMax -
    /// 4 to decide whether the right button shows.
    /// </summary>
    private int             scrollPos;
    private int             scrollMax;
	/// <summary>
	/// Index of the scroll target reached once the running move ends. It is used as an index into
	/// scrollPosTbl.
	/// </summary>
	private int				nextPos;
	/// <summary>
	/// Length of each scroll move, handed to MovePosition as its duration value.
	/// </summary>
	private const int		MOVE_TIME = 6;
    private Vector2         oldMousePosition;
    private Vector3         oldScreenToWorldPointPosition;

	private const int					PARTS_SCROLL_LEFT = 2;
	private const int					PARTS_SCROLL_RIGHT = 3;
	private ServentRecovery				SR = null;
	/// <summary>
	/// A value of 1 marks a drop slot as registered by SetDropPosition. This array and the two
	/// corner arrays are the same instances handed to every DragDropObject.
	/// </summary>
	private int[]						DropPosUse = new int[8];
    private Vector2[]					DropPositionLU = new Vector2[8];
    private Vector2[]					DropPositionRD = new Vector2[8];
	/// <summary>
	/// Scroll target per icon, filled in child order by UpdateScrollContentSize; the table grows
	/// when more than 100 icons are laid out.
	/// </summary>
	private Vector2[]					scrollPosTbl = new Vector2[100];
	private SE.Utility.MovePosition		moveObject = new SE.Utility.MovePosition();

	/// <summary>
	/// Keeps Update idle until Initialize sets the state to NONE.
	/// </summary>
	void Start () {
		state = State.SCENE_END;
	}

	private void Update () {
		
		if ( State.SCENE_END == state ){
			return;
		}
        // Shows or hides the scroll arrows on every active frame, so they follow scrollPos and
        // scrollMax without separate calls.
        setScrollControll();

		switch ( state ){
		    case State.NONE:
			    MakeSelectObjFlag = false;
                if (DragDropFlag)
                {
                    // マウスクリック開始
                    if (Input.GetMouseButtonDown(0)) {
				        Vector3 v = Input.mousePosition;
				        v.z = 10.0f;
				        v = Input.mousePosition;
				        // The world point of the press is used for the button hit tests, for the
				        // icon hit tests and as the drag start point for the DragDropObject.
				        Vector3 SPpositionPos = Camera.main.ScreenToWorldPoint( v );
                        oldScreenToWorldPointPosition = SPpositionPos;
                        DragDropObj = null;
                         
                        if ( content_obj != null ) {
						    Debug.Log("name start");
                            Transform LU = null;
						    Transform RD = null;
                            // A press inside a visible scroll button's LUPos/RDPos rectangle ends
                            // Update at this point, so pressing an arrow never starts a drag.
                            // These markers have LU above RD, so y must lie below LU and above RD.
                            if ( partsObj[PARTS_SCROLL_LEFT].activeSelf ) {
						        foreach (Transform t in partsObj[PARTS_SCROLL_LEFT].transform) {
							        if ( t.name == "LUPos" ){
								        LU = t.gameObject.transform; 
							        }
							        if ( t.name == "RDPos" ){
								        RD = t.gameObject.transform; 
							        }
						        }
						        if ( LU != null && RD != null ){
							        if ( (SPpositionPos.x > LU.position.x) && (SPpositionPos.x < RD.position.x ) && (SPpositionPos.y > RD.position.y) && (SPpositionPos.y < LU.position.y) ){
								        return;
							        }
						        }
							}
							if ( partsObj[PARTS_SCROLL_RIGHT].activeSelf ) {
						        foreach (Transform t in partsObj[PARTS_SCROLL_RIGHT].transform) {
							        if ( t.name == "LUPos" ){
								        LU = t.gameObject.transform; 
							        }
							        if ( t.name == "RDPos" ){
								        RD = t.gameObject.transform; 
							        }
						        }
						        if ( LU != null && RD != null ){
							        if ( (SPpositionPos.x > LU.position.x) && (SPpositionPos.x < RD.position.x ) && (SPpositionPos.y > RD.position.y) && (SPpositionPos.y < LU.position.y) ){
								        return;
							        }
						        }
							}
                            // Only children with a ServentContent are tested. Each one is
                            // hit-tested against its objectLU and objectRD markers, which
                            // MakeServentIcon creates.
                            foreach (Transform t in content_obj.transform) {
								ServentContent sc = t.GetComponent<ServentContent>();
								if ( sc != null ){
						            LU = null;
						            RD = null;
						            foreach (Transform t2 in t.transform) {
							            if ( t2.name == "objectLU" ){
								            LU = t2.gameObject.transform; 
							            }
							            if ( t2.name == "objectRD" ){
								            RD = t2.gameObject.transform; 
							            }
						            }
						            if ( LU != null && RD != null ){
							            // objectLU sits at (-64,-64) and objectRD at (64,64), so
							            // for icons LU has the lower y. That is why this test puts
							            // y between LU.y and RD.y, the reverse of the button test.
							            if ( (SPpositionPos.x > LU.position.x) && (SPpositionPos.x < RD.position.x ) && (SPpositionPos.y > LU.position.y) && (SPpositionPos.y < RD.position.y) ){
                                            DragDropObj = t.gameObject;
                                            Vector2 oldPos = DragDropObj.transform.position;
                                            Vector2 oldScale = DragDropObj.transform.localScale;
							                // The icon in the grid is hidden but kept, and it is
							                // passed to the DragDropObject as the original. A copy
							                // built with Mode 1 is parented to rootCanvas, so it
							                // is not clipped by or moved with the scroll content.
							                t.gameObject.SetActive(false);
								            ServentContent scc = DragDropObj.GetComponent<ServentContent>();
                                            selectObject = MakeServentIcon( 1,0, scc.id, scc.playerId, scc.formId );
							                selectObject.transform.position = new Vector2(oldPos.x, oldPos.y);
							                selectObject.transform.localScale = new Vector2(oldScale.x, oldScale.y);
							                selectObject.AddComponent<DragDropObject>();
							                DragDropObject ddo = selectObject.GetComponent<DragDropObject>();
							                // The copy gets the drop slot flags and corners, the
							                // press point, the hidden original and its player and
							                // formation ids.
							                ddo.Initialize( 0, scc.formId, oldScreenToWorldPointPosition, DropPosUse, DropPositionLU, DropPositionRD, DragDropObj, scc.playerId );
							                MakeSelectObjFlag = true;
							            }
						            }
								}
                            }
                        }
                    }
                }
			    break;
		    case State.SCROLL_LEFT:
			    // The move is along X only, toward the stored target for icon nextPos over
			    // MOVE_TIME. State goes to SCROLL_WAIT right away, so this runs once per scroll.
			    moveObject.SetMoveValueForGameObjectNowPosition( SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, content_obj, scrollPosTbl[nextPos], MOVE_TIME );
			    state = State.SCROLL_WAIT;
			    break;
		    case State.SCROLL_RIGHT:
			    moveObject.SetMoveValueForGameObjectNowPosition( SE.Utility.MovePosition.MoveState.MoveLinier, SE.Utility.MovePosition.MoveDirection.MoveX, content_obj, scrollPosTbl[nextPos], MOVE_TIME );
			    state = State.SCROLL_WAIT;
			    break;
		    case State.SCROLL_WAIT:
			    // scrollPos is only updated once the move ends. Until then the state is not NONE,
			    // so the scroll buttons ignore further presses.
			    if ( moveObject.IsMoveEnd() ) { 
				    scrollPos = nextPos;
				    state = State.NONE;
			    } else {
				    moveObject.CalcMoveValueGameObject();
			    }
			    break;
		}
	}

	// 初期化
	public void Initialize ( ServentContent.ContentClick i_listener, Transform i_free_content_parent = null ) {
		// Clears old icons and sets the default layout: a 10-unit padding rectangle, 136-unit
		// icons and 10-unit gaps. scrollMax becomes the player count, and the content is reset to
		// its origin.
		RemoveServentIconAll();

        // Rect.Set takes x, y, width and height, so xMin and yMin become 10 and yMax becomes 20.
        Padding.Set(10.0f, 10.0f, 10.0f, 10.0f);
        iconSize.x = 136.0f;
        iconSize.y = 136.0f;
        padding_content_width = 10.0f;
        padding_content_height = 10.0f;

		content_click_listener = i_listener;
		DragDropFlag = false;
		DragDropObj = null;
		FormIconFlag = false;
        scrollPos = 0;
        scrollMax = UserParameter.Instance.GetPlayerAllCount();
        content_obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
		// Leaving SCENE_END here is what lets Update begin handling input.
		state = State.NONE;
	}

	/// <summary>
	/// Drops the cached prefab references so they are loaded again when next needed.
	/// </summary>
	public void Release() {
		RemoveServentIconAll();
		prefab_resource = null;
		prefab_resource2 = null;
		for ( int i = 0; i < 4; i++ ){
			prefab_resource3[i] = null;
		}
		prefab_resource4 = null;
		state = State.NONE;
	}

	// アイコン削除
	public void RemoveServentIconAll () {
		// The state goes back to NONE only when there is a content object to clear.
		if ( content_obj != null ) {
			foreach (Transform t in content_obj.transform) {
				Destroy(t.gameObject);
			}
			state = State.NONE;
		}
	}

	/// <summary>
	/// Mode 0 parents the icon to the scroll content and any other Mode to rootCanvas. For example,
	/// servent_id 42 names it icon_000042 and loads images/ServentIcon/ic_000042; id 0 keeps the
	/// prefab's own sprite.
	/// </summary>
	public GameObject MakeServentIcon( int Mode, int idx, int servent_id, int player_id=0, int formId=0, int newFlag=0, bool story_flag = false ) {
		if ( prefab_resource == null ) {
			prefab_resource = Resources.Load(PREFAB_PATH) as GameObject;
		}

		GameObject icon = (GameObject)Instantiate(prefab_resource);
        if (Mode == 0)
        {
            icon.transform.SetParent(content_obj.transform, false);
        }
        else
        {
            icon.transform.SetParent(rootCanvas.transform, false);
        }
		icon.name = string.Format( "icon_{0:000000}", servent_id );
		if ( servent_id != 0 ) {
			string path = string.Format( "images/ServentIcon/ic_{0:000000}", servent_id );
			Sprite sprite = Resources.Load<Sprite>(path);
			icon.GetComponent<UnityEngine.UI.Image>().sprite = sprite;
		}

		GameObject prefab2 = null;
		ServentContent content = icon.GetComponent<ServentContent>();
		content.idx = idx;
		content.id = servent_id;
		content.playerId = player_id;
		content.formId = formId;
		// The formation frame and number are added only when a player id and formation id are both
		// set and formation icons are enabled. formId then selects one of the four cached number
		// prefabs.
		if(player_id != 0 && formId != 0 && FormIconFlag)
		{
			if ( prefab_resource2 == null ) {
				prefab_resource2 = Resources.Load(PREFAB_PATH2) as GameObject;
			}
			prefab2 = (GameObject)Instantiate(prefab_resource2);
            prefab2.transform.SetParent(icon.transform, false);
			prefab2.name = "formation";

			if ( prefab_resource3[formId-1] == null ) {
				prefab_resource3[formId-1] = Resources.Load(PREFAB_PATH3+formId) as GameObject;
			}
			prefab2 = (GameObject)Instantiate(prefab_resource3[formId-1]);
            prefab2.transform.SetParent(icon.transform, false);
			prefab2.name = "form_num";
		}

		if ( newFlag != 0 ) {
			if ( prefab_resource4 == null ) {
				prefab_resource4 = Resources.Load(PREFAB_PATH4) as GameObject;
			}
			prefab2 = (GameObject)Instantiate(prefab_resource4);
            prefab2.transform.SetParent(icon.transform, false);
			prefab2.name = "new";
		}

		//　期間限定明示
		if ( story_flag != false ) {
			if ( prefab_resource5 == null ) {
				prefab_resource5 = Resources.Load("Prefab/StoryLimitLabel") as GameObject;
			}
			prefab2 = (GameObject)Instantiate(prefab_resource5);
            prefab2.transform.SetParent(icon.transform, false);
			prefab2.name = "story_lim";
		}
		
		//　疲労度の判定をする
		var player = UserParameter.Instance.GetPlayerFromPlayerID(player_id);
		// A tired player gets the TIRED status before an attribute match is checked. When neither
		// holds, the status set by the prefab is left as it is.
		if ( player != null ) {
			if ( player.is_tired )
			{
				icon.GetComponent<ServentContent>().setStatus((int)ServentContent.State.TIRED);
			}
			else if ( player.is_attribute_match )
			{
				icon.GetComponent<ServentContent>().setStatus((int)ServentContent.State.MATCH);
			}
		}

        icon.GetComponent<ServentContent>().SetMyObject(icon);
        // 左上と右下の座標にダミーのオブジェクトを作成
        prefab2 = new GameObject("objectLU");
        prefab2.AddComponent<RectTransform>();
        prefab2.transform.SetParent(icon.transform, false);
        RectTransform r = prefab2.GetComponent<RectTransform>();
        r.anchoredPosition = new Vector2(-64.0f, -64.0f);

        prefab2 = new GameObject("objectRD");
        prefab2.AddComponent<RectTransform>();
        prefab2.transform.SetParent(icon.transform, false);
        r = prefab2.GetComponent<RectTransform>();
        r.anchoredPosition = new Vector2(64.0f, 64.0f);
		return icon;
	}

	public GameObject SetMakeServentIcon( int idx, int servent_id, int player_id=0, int formId=0, int newFlag=0, bool story_flag = false) {
		GameObject icon = MakeServentIcon(0, idx, servent_id, player_id, formId, newFlag, story_flag);
		// 登録されているアイコンキーを渡す
		if ( servent_id != 0 ) {
			// Only icons with a nonzero id get the click listener passed to Initialize.
			icon.GetComponent<ServentContent>().SetContentClickListener(content_click_listener);
		}
		// The whole layout runs again on every added icon, which also rebuilds scrollPosTbl.
		UpdateScrollContentSize();
		return icon;
	}

	//　隊列顔書き換え
	public void rewriteFace( UsrFormation usrFormation ){

		// Each child's player id is looked up in slots 1 to 4 of the formation, and the first
		// match sets the new formId; no match gives 0. The overlays change only when formation
		// icons are enabled.
		foreach (Transform t in content_obj.transform) {
			
			ServentContent sc = t.GetComponent<ServentContent>();
			int formId;

			//　設定する編成を検索
			if( usrFormation.player_id_1 == sc.playerId ) { 			formId = 1;}
			else if( usrFormation.player_id_2 == sc.playerId ) { 		formId = 2;}
			else if( usrFormation.player_id_3 == sc.playerId ) { 		formId = 3;}
			else if( usrFormation.player_id_4 == sc.playerId ) { 		formId = 4;}
			else{														formId = 0;}
			
			if ( FormIconFlag ) {
				if ( sc.formId != 0 || formId != 0 ) {
					GameObject icon = t.gameObject;
					// Three cases follow. A player not yet in a formation gets a frame and a
					// number, a player leaving one has both removed, and a player moving between
					// slots only has the number replaced.
					if ( sc.formId == 0 && formId != 0 ){	//　編成の顔書き込み
						if ( prefab_resource2 == null ) {
							prefab_resource2 = Resources.Load(PREFAB_PATH2) as GameObject;
						}
						GameObject prefab2 = (GameObject)Instantiate(prefab_resource2);
                        prefab2.transform.SetParent(icon.transform, false);
						prefab2.name = "formation";

						if ( prefab_resource3[formId-1] == null ) {
							prefab_resource3[formId-1] = Resources.Load(PREFAB_PATH3+formId) as GameObject;
						}
						prefab2 = (GameObject)Instantiate(prefab_resource3[formId-1]);
                        prefab2.transform.SetParent(icon.transform, false);
						prefab2.name = "form_num";
					} else if ( sc.formId != 0 && formId == 0 ){	//編成顔リセット
						foreach (Transform t2 in t.transform) {
							if ( t2.name == "formation" ){
								Destroy(t2.gameObject);
							}
						}
						foreach (Transform t2 in t.transform) {
							if ( t2.name == "form_num" ){
								Destroy(t2.gameObject);
							}
						}
					} else if ( sc.formId != formId ) {				//編成顔書き換え
						foreach (Transform t2 in t.transform) {
							if ( t2.name == "form_num" ){
								Destroy(t2.gameObject);
							}
						}
						if ( prefab_resource3[formId-1] == null ) {
							prefab_resource3[formId-1] = Resources.Load(PREFAB_PATH3+formId) as GameObject;
						}
						GameObject prefab2 = (GameObject)Instantiate(prefab_resource3[formId-1]);
                        prefab2.transform.SetParent(icon.transform, false);
						prefab2.name = "form_num";
					}
				}
				// The stored formId changes only while formation icons are enabled, so later calls
				// compare against what is drawn.
				sc.formId = formId;
			}
		}
	}

	//番号指定　疲労度、適正　書き換え
	public void rewriteFace2( int player_id ){
		ServentContent scc;
		foreach (Transform t in content_obj.transform) {
			
			// Unlike MakeServentIcon, this sets NORMAL when the player is neither tired nor
			// matched, so an earlier status is cleared.
			scc = t.gameObject.GetComponent<ServentContent>();
			
			//　設定する編成を検索
			if( scc != null && scc.playerId == player_id )
			{
				//　疲労度の判定をする
				var player = UserParameter.Instance.GetPlayerFromPlayerID(player_id);
				if ( player.is_tired )
				{
					scc.setStatus((int)ServentContent.State.TIRED);
				}
				else if ( player.is_attribute_match )
				{
					scc.setStatus((int)ServentContent.State.MATCH);
				}
				else
				{
					scc.setStatus((int)ServentContent.State.NORMAL);
				}
			}
		}
	}

	//幅設定
	public void SetContentRange( int set_col ) {
		column = set_col;
		UpdateScrollContentSize();
	}

	//　基準座標設定
	public void SetPadding( Rect set_padding ) {
		Padding = set_padding;
		UpdateScrollContentSize();
	}

	//　顔サイズ設定
	public void SetIconSize(Vector2 icon_size)
	{
		iconSize = icon_size;
		UpdateScrollContentSize();
	}

	//　Ｘ調節設定
	public void SetPaddingX( float x ){
		// Unlike the setters above, this does not run the layout, so the new gap takes effect on
		// the next UpdateScrollContentSize.
		padding_content_width = x;
	}

	//　ドラッグアンドドロップフラグ設定
	public void SetDragDropEnable( bool dragdrop_flag ) {
		DragDropFlag = dragdrop_flag;
	}

	//　編成顔表示フラグ設定
	public void SetFormationIconEnable( bool formIcon_flag ) {
		FormIconFlag = formIcon_flag;
	}

	/// <summary>
	/// Places every child by its idx and records a scroll target for each. It moves the content
	/// back to y 0 and sizes it from the largest column and row used.
	/// </summary>
	public void UpdateScrollContentSize() {
		Vector3 pos = new Vector3(0.0f,0.0f,0.0f);
		int x_max = 0;
		int y_max = 0;
		int idxSum = 0;
		padding = Padding; // Contents(content_obj)は size を anchor に指定し content_obj 親の中心に配置する事を前提
		
		content_width = iconSize.x;
		content_height = iconSize.y;
		foreach (Transform t in content_obj.transform) {
			// スクロールコンテンツ領域
			ServentContent sc = t.GetComponent<ServentContent>();
			int x = sc.idx % column;
			int y = sc.idx / column;
			// Each icon is placed by its center. For example, idx 5 with 4 columns, 136-unit
			// icons, 10-unit gaps and xMin/yMin of 10 gives column 1 and row 1. That is x = 10 +
			// 68 + 136 + 10 = 224 and y = -10 - 68 - 136 - 10 = -224.
			pos.x = padding.xMin + (content_width / 2)                           + ( x * content_width );// 原点を指定から Icon の左上に変更（→ Icon の中心に変更）
			pos.y = -padding.yMin + -(content_height / 2) + -( y * content_height );// 原点を指定から Icon の左上に変更
			if ( x > 0 ) {
				pos.x += x * padding_content_width;
			}
            if (y > 0) {
                pos.y -= y * padding_content_height;
            }
			t.GetComponent<RectTransform>().anchoredPosition = pos;
			// The table doubles when the child count reaches its length, so icon counts above 100
			// still get a slot.
			if ( idxSum >= scrollPosTbl.Length ) {
				System.Array.Resize( ref scrollPosTbl, scrollPosTbl.Length * 2 );
			}
			// The target is the negated left edge of the icon plus 40. For the icon at x 224 that
			// gives -(224 - 68) + 40 = -116, the X the content moves to so that icon comes into
			// view.
			scrollPosTbl[idxSum++] = new Vector2( - ( pos.x - (content_width / 2.0f) ) + 40.0f , pos.y);
			if ( x_max < x ) {
				x_max = x;
			}
			if ( y_max < y ) {
				y_max = y;
			}
		}
		// Changes the highest column and row indices into counts, so one full row of 4 gives 4
		// columns.
		x_max++;
		y_max++;

        pos = content_obj.GetComponent<RectTransform>().anchoredPosition;
        pos.y = 0;
		content_obj.GetComponent<RectTransform>().anchoredPosition = pos;

		// サイズ変更
        Vector2 size = content_obj.GetComponent<RectTransform>().sizeDelta;
        // Width counts only the columns beyond four. With 4 columns this leaves just xMin (10),
        // and with 8 columns it is 10 + 4 * 146 = 594.
        size.x = padding.xMin + ((x_max-4) * (content_width + padding_content_width));
        // Height is the rows times icon plus gap, minus the last gap, plus top and bottom padding.
        // With the defaults, 2 rows give 10 + 2 * 146 - 10 + 20 = 312.
        size.y = padding.yMin + (y_max * (content_height + padding_content_height)) - padding_content_height + padding.yMax;
        content_obj.GetComponent<RectTransform>().sizeDelta = size;
	}


	//　ドロップエリアの登録
	public void SetDropPosition( int idx, Vector2 pos,Vector2 pos2 ) {
		// idx must be 0 to 7, the size of the three drop arrays.
		DropPositionLU[idx].x = pos.x;
		DropPositionLU[idx].y = pos.y;
		DropPositionRD[idx].x = pos2.x;
		DropPositionRD[idx].y = pos2.y;
		DropPosUse[idx] = 1;
	}

	/// <summary>
	/// Returns the drag copy only in the window described for MakeSelectObjFlag, and null
	/// otherwise.
	/// </summary>
	public GameObject getSelectObj() {
		if ( MakeSelectObjFlag ) {
			return selectObject;
		}
		return null;
	}

	//　初期座標情報取得
	public Vector2 GetLUPos(){
		// Returns the world position of the first corner marker in partsObj.
		return partsObj[0].transform.position;
	}
	public Vector2 GetRDPos(){
		return partsObj[1].transform.position;
	}

	// ボタン登録
	public void SetUseContentButton ( bool is_use ) {
		foreach (Transform t in content_obj.transform) {
			UnityEngine.UI.Image img = t.GetComponent<UnityEngine.UI.Image>();
			// Turning raycastTarget off on every icon image stops the icons from receiving clicks.
			img.raycastTarget = is_use;
		}
	}

	/// <summary>
	/// Does nothing when partsObj is empty. Otherwise the left arrow is hidden at the first
	/// position and the right arrow from scrollMax - 4 on.
	/// </summary>
	private void setScrollControll() {
        if (partsObj.GetLength(0) != 0)
        {
            if (scrollPos == 0)
            {
                partsObj[PARTS_SCROLL_LEFT].SetActive(false);
            }
            else
            {
                partsObj[PARTS_SCROLL_LEFT].SetActive(true);
            }

            if (scrollPos >= (scrollMax - 4))
            {
                partsObj[PARTS_SCROLL_RIGHT].SetActive(false);
            }
            else
            {
                partsObj[PARTS_SCROLL_RIGHT].SetActive(true);
            }
        }
	}

    /// <summary>
    /// With scrollMax 0 the right-arrow test scrollPos &gt;= -4 holds, so both arrows stay hidden
    /// on the following Updates too.
    /// </summary>
    public void resetScrollControll()
    {
        partsObj[PARTS_SCROLL_LEFT].SetActive(false);
        partsObj[PARTS_SCROLL_RIGHT].SetActive(false);
        scrollMax = 0;
        scrollPos = 0;
    }

	// スクロール右ボタン
	public void onRightButton () {
		// Accepted only when idle and not at the end. For example, with 10 players from 4 the
		// target would be 8, but that is clamped to 6, which then hides the right arrow.
		if ( ( State.NONE == state ) && ( scrollPos < ( scrollMax - 4 ) ) ) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);
            nextPos = scrollPos + 4;
            if (nextPos >= (scrollMax - 4))
            {
                nextPos = scrollMax - 4;
            }
			state = State.SCROLL_RIGHT;
		}
	}

	// スクロール左ボタン
	public void onLeftButton () {
		if ( ( State.NONE == state ) && ( scrollPos >= 0 )) {
			SoundManager.Instance.playSE(SoundDefine.SE_OK);
            // Steps back four icons and clamps at 0, so from 2 the target is 0.
            nextPos = scrollPos - 4;
            if (nextPos < 0 )
            {
                nextPos = 0;
            }
			state = State.SCROLL_LEFT;
		}
	}
}
