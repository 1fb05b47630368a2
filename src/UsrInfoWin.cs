/*
 * Builds a user information window. Initialize reads the user entry and item counts from
 * UserParameter, creates a numeric text display under each numbered slot of textObj through
 * DispParam, writes the user name directly, and arms the open tween. Update scales the window
 * open, idles until the back button is pressed, and scales it shut. It then destroys the created
 * displays in release and ends in SCENE_END, where IsActiveAndEnabled turns false.
 */
using UnityEngine;
using UnityEngine.UI;
using SE.NetClient;
using DataBase;

using SE.Utility;


/* ユーザ情報ウィンドウ */
public class UsrInfoWin : MonoBehaviour {
    public enum State{
		NONE,
        USR_INFO_IN,
        USR_INFO_IN_WAIT,
        USR_INFO,
        USR_INFO_OUT,
        USR_INFO_OUT_WAIT,
        SCENE_END,
    }

	public const int	MOVE_TIME = 10;
	
	public const int	OBJ_MINE = 0;				// ウィンドウ本体
	public const int	BACK_BUTTON = 1;			// 戻るボタン

	public const int	USR_INFO_OBJ_MAX = 2;
	
	public const int	TEXT_OBJ_FREE_JEWEL = 0;	// フリージュエル
	public const int	TEXT_OBJ_SOCIAL_JEWEL = 1;	// ソーシャルジュエル
	public const int	TEXT_OBJ_ORB = 2;			// オーブ
	public const int	TEXT_OBJ_MATERIAL = 3;		// マテリアル
	public const int	TEXT_OBJ_KENKI = 4;			// 進捗
	public const int	TEXT_OBJ_DRINK = 5;			// ドリンク
    public const int    TEXT_OBJ_UID = 6;           // ユーザID  
	public const int	TEXT_OBJ_AP = 7;			// 作業環境
	public const int	TEXT_OBJ_ROULETTE = 8;		// 採掘材料
	public const int	TEXT_OBJ_NAME = 10;			// ユーザ名
	public const int	TEXT_OBJ_MAX = 11;			//テキストの数
    const string PREFAB_FONT_PATH = "Prefab/FontText";

	State	state;
    public GameObject[] usrInfoObj;
    public Text[] usrInfoText;
    /// <summary>
    /// Indexed by the TEXT_OBJ constants; index 9 has no constant and is not used here.
    /// </summary>
    public GameObject[] textObj;   /* 0:フリージュエル,1:ソーシャルジュエル,2:オーブ,3:マテリアル,4:進捗,5:ドリンク,6:ユーザID,7:作業環境,8:採掘材料,10:ユーザ名 */

    /// <summary>
    /// Loaded on the first DispParam call and reused for every later display.
    /// </summary>
    private GameObject prefab_font_resource = null;
    private FontManager FMobject;
    private MovePosition unitMoveObject = new MovePosition();

	/* ウィンドウ作成 */
	public static UsrInfoWin makeUserInfoWin(Transform t_parent){
		GameObject prefab_resource = Resources.Load("Prefab/UserInfo") as GameObject;
		GameObject obj = (GameObject)Instantiate(prefab_resource);
		UsrInfoWin usr_info_win = obj.GetComponent<UsrInfoWin>();
		obj.transform.SetParent(t_parent, false);
		
		usr_info_win.Initialize();
		return usr_info_win;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		switch( state ){
		case State.USR_INFO_IN:
            unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(MovePosition.MoveState.MoveLinier, usrInfoObj[OBJ_MINE], new Vector2(0, 0), new Vector2(1, 1), MOVE_TIME);
			state = State.USR_INFO_IN_WAIT;
			break;
		case State.USR_INFO_IN_WAIT:
			if(unitMoveObject.IsMoveEnd()){
				state = State.USR_INFO;
			}
			else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.USR_INFO_OUT:
            unitMoveObject.SetMoveValueForGameObjectScale(MovePosition.MoveState.MoveLinier, usrInfoObj[OBJ_MINE], new Vector2(1, 1), new Vector2(0, 0), MOVE_TIME);
			state = State.USR_INFO_OUT_WAIT;
			break;
		case State.USR_INFO_OUT_WAIT:
			if(unitMoveObject.IsMoveEnd()){
				// Runs only after the shrink finishes, so the displays stay visible during the
				// close animation.
				release();
                state = State.SCENE_END;
			}
			else{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
        default:
            break;
		}
	}
	
	public void Initialize(){
		//ユーザー情報から取得-------
        DataBase.UsrEntry entry = UserParameter.Instance.GetEntry();
		/* 課金ジュエル */
		FMobject = DispParam(TEXT_OBJ_FREE_JEWEL, 16, 14);
		// Jewel counts are widened to long for SetFigureLong; the orb value is passed as it is.
		FMobject.SetFigureLong((long)entry.game_jewel);
		/* 無課金ジュエル */
		FMobject = DispParam(TEXT_OBJ_SOCIAL_JEWEL, 16, 14);
		FMobject.SetFigureLong((long)entry.social_jewel);
		/* オーブ */
		FMobject = DispParam(TEXT_OBJ_ORB, 14, 24);
		FMobject.SetFigureLong(entry.game_orb);

        DataBase.UsrEntry usrEntry = UserParameter.Instance.GetEntry();

        /* マテリアル */
        double material = UserParameter.Instance.getMaterial(usrEntry);
        FMobject = DispParam(TEXT_OBJ_MATERIAL, 14, 24);
        FMobject.SetFigureDouble(material);

        /* 進捗 */
        int num = UserParameter.Instance.GetPlayerAllCount();
        FMobject = DispParam(TEXT_OBJ_KENKI, 14, 24);
        // Integer counts go through SetFigureFloat, while the material value uses the double
        // setter.
        FMobject.SetFigureFloat(num);

        /* ドリンク */
        DataBase.UsrItem item = UserParameter.Instance.GetItemId(1);
        // A missing item record shows as 0 instead of failing; num is reused for every item count
        // below.
        if (item == null){
            num = 0;
        }
        else{
            num = item.item_num;
        }
        FMobject = DispParam(TEXT_OBJ_DRINK, 14, 24);
        FMobject.SetFigureFloat(num);

		//ユーザID
		var USerID = new userIdSerialize();
		FMobject = DispParam(TEXT_OBJ_UID, 14, 24);
		// The ID is centred, unlike the left-aligned numbers DispParam sets up, and is shown as a
		// string built by userIdSerialize.
		FMobject.SetFontDispState(FontManager.DispState.CENTER);
		FMobject.SetFigureString( USerID.getUserId(usrEntry));

        /* 作業環境 */
        item = UserParameter.Instance.GetItemId(3);
        if (item == null) {
            num = 0;
        } else {
            num = item.item_num;
        }
		FMobject = DispParam(TEXT_OBJ_AP, 14, 24);
        FMobject.SetFigureFloat(num);

        /* 採掘材料 */
        item = UserParameter.Instance.GetItemId(2);
        if (item == null) {
            num = 0;
        } else {
            num = item.item_num;
        }

		FMobject = DispParam(TEXT_OBJ_ROULETTE, 14, 24);
        FMobject.SetFigureFloat(num);

		//ユーザ名
		textObj[TEXT_OBJ_NAME].GetComponent<Text>().text = usrEntry.user_name;
        state = State.USR_INFO_IN;
    }

    /* テクスト数値設置 */
    FontManager DispParam(int objNum, int length, int fontSize, int font_color = 0){
        if(prefab_font_resource == null){
            prefab_font_resource = Resources.Load(PREFAB_FONT_PATH) as GameObject; 
        }
        
		RectTransform rect;
		GameObject fontObj = (GameObject)Instantiate(prefab_font_resource);
		rect = textObj[objNum].GetComponent<RectTransform>();
		Vector2 pos = rect.sizeDelta;
		// Places the text start near the slot's left edge: half the slot width left of centre,
		// nudged in by a quarter of the font size; a 200-wide slot with font size 14 gives x =
		// -100 + 3.5 = -96.5.
		pos.x = (-pos.x / 2) + (fontSize / 4f);
		pos.y = 0;
		// Passing false keeps the display's local layout relative to the slot instead of its world
		// position.
		fontObj.transform.SetParent(textObj[objNum].transform, false);
		FontManager FMobject = fontObj.GetComponent<FontManager>();
		FMobject.Initialize(length, fontSize, pos, FontManager.DispState.LEFT);
        FMobject.SetFontColor(font_color);

        return FMobject;
    }
	
	/* プレハブから生成したオブジェクトを削除 */
	void release(){
		// Covers the slots from free jewel through user ID.
		releaseOne(textObj[TEXT_OBJ_FREE_JEWEL]);
		releaseOne(textObj[TEXT_OBJ_SOCIAL_JEWEL]);
		releaseOne(textObj[TEXT_OBJ_ORB]);
		releaseOne(textObj[TEXT_OBJ_MATERIAL]);
		releaseOne(textObj[TEXT_OBJ_KENKI]);
		releaseOne(textObj[TEXT_OBJ_DRINK]);
		releaseOne(textObj[TEXT_OBJ_UID]);
	}
	
	void releaseOne(GameObject subObj){
		// Only children that carry a FontManager are destroyed, and other children of the slot
		// stay in place. Unity defers Destroy to the end of the frame, so removing children while
		// iterating the transform does not disturb the loop.
		foreach( Transform child in subObj.transform )
		{
			
			FontManager fontManager = child.GetComponent<FontManager>();
			if( fontManager != null ){
				Destroy(fontManager.gameObject);
			}
			
		}	
	}
	
	public bool IsActiveAndEnabled(){
		if( state == State.SCENE_END)
			return false;
		return true;
	}
	
	public void OnBackButtonClick(){
        SoundManager.Instance.playSE(SoundManager.SEKind.SE_CANSEL);        //キャンセルSE再生
        state = State.USR_INFO_OUT;
    }
}
