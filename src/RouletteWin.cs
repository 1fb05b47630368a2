/*
 * A roulette window that scales in, spends a ticket on a server gacha call when the start button
 * is pressed, spins its wheel to the prize's segment, shows a popup, and scales out when the back
 * button is pressed. MakeRouletteWindow shows the parent's Image as a backdrop, instantiates the
 * prefab and calls Initialize, which sets ROULETTE_IN. Update moves the states along frame by
 * frame. ROULETTE is the idle state that both button handlers require. RouletteStart sends the
 * request. Its success callback fills mstGachaItem and effectEndAngle and switches to
 * ROULETTE_EFFECT. Its error callback stores err_result, which stops Update and can be read
 * through IsConnect and GetErrResult.
 */
using UnityEngine;
using UnityEngine.UI;
using DataBase;
using SE.NetClient;

public class RouletteWin : MonoBehaviour {
    public enum State {
        NONE,
        ROULETTE_COM,               // ルーレットを回すやつ
        ROULETTE_COM_WAIT,
        ROULETTE_IN,                // 演出出現
        ROULETTE_IN_WAIT,           // 演出出現終わるやつ
        ROULETTE,                   // ルーレットの演出
        ROULETTE_WAIT,              // ルーレット終わるやつ
        ROULETTE_EFFECT,            // しゃんしゃんするやつ
        ROULETTE_EFFECT_WAIT,
        ROULETTE_OUT,               // 演出消える
        ROULETTE_OUT_WAIT,          // 演出消えるやつ
        ROULETTE_POPUP,
        ROULETTE_POPUP_WAIT,
        ROULETTE_ERROR,
        ROULETTE_ERROR_WAIT,

        SCENE_END                   // 終了
    }
    // 外部から変更出来るパーツ
    const int PARTS_ROOT        = 0;    //ぜんぱん
    const int PARTS_CIRCLE      = 1;    //針以外のルーレットの部分
    const int PARTS_POINT       = 2;    // 針の部分
    const int PARTS_START_OFF   = 3;    // 実行ボタン
    const int PARTS_START_ON    = 4;    // 選択できなくて黄色くなってるやつ
    const int PARTS_COUNT       = 5;    // 個数のみ
    const int PARTS_BACK        = 6;    // もどるボタン

    public GameObject[] partsObj;

    public const int MOVE_TIME = 10;            // サイズの拡大と消し
    const int STOP_TIME = 5;
    State state;
    FontManager FMobject;

    const string PREFAB_FONT_PATH = "Prefab/FontText";
    GameObject prefab_font_resource = null;

    DataBase.MstGachaItem               mstGachaItem = new DataBase.MstGachaItem();
    DataBase.DB_Result purchase_gacha_res;
    DataBase.ExecuteAndRegisterGacha_Res gacha_item_res;
    DataBase.UsrEntry usrEntry;
    PopupWindow     popupObject;
    /// <summary>
    /// The spin animation state: the current z angle in degrees, the angular speed per frame, and
    /// the change in speed per frame. effectStatus is the spin phase.
    /// </summary>
    int effectStatus;
    int effectCount;
    float effectAngle;
    float effectVec;
    float effectAcc;
    float effectEndAngle;
    float effectStopAngle;
    Image mask_img;

    bool is_connect = false;
    DataBase.DB_Result err_result = null;

    SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();
    public bool IsConnect() {
        return( is_connect );
    }
    public DataBase.DB_Result GetErrResult() {
        return( err_result );
    }
    public void ClearConnect() {
        is_connect = false;
        err_result = null;
    }

    public static RouletteWin MakeRouletteWindow( Transform t_parent ) {
        GameObject obj;
        GameObject prefab;

        Image img = t_parent.GetComponent<Image>();
        if ( img != null ) {
            img.enabled = true;
        }

        prefab = ( GameObject )Resources.Load( "Prefab/RouletteWin" );

        obj = Instantiate( prefab );
        RouletteWin script = obj.GetComponent<RouletteWin>();
        obj.transform.SetParent( t_parent, false );
        script.Initialize();
        return( script );
    }

    private void Start() {

    }

    private void Update() {
        // After a server error, nothing in Update runs until ClearConnect clears err_result.
        if ( err_result != null ) {
            return;
        }

        switch ( state ) {
  
        case State.ROULETTE_COM:
            state       = State.ROULETTE_COM_WAIT;
            RouletteStart();
            break;

        case State.ROULETTE_COM_WAIT:

            break;

        case State.ROULETTE_IN:
            // Random.Range with int arguments excludes the max, so the wheel starts at one of the
            // eight 45-degree steps from 0 to 315.
            effectAngle = 45 * UnityEngine.Random.Range(0, 8);
            Vector3 vec = partsObj[PARTS_CIRCLE].transform.eulerAngles;
            vec.z = effectAngle;
            partsObj[PARTS_CIRCLE].transform.eulerAngles = new Vector3(vec.x, vec.y, vec.z);
            partsObj[PARTS_START_ON].SetActive( false );
            partsObj[PARTS_START_OFF].SetActive( true );

            // The root scales linearly from 0 to 1. ROULETTE_IN_WAIT advances the scale each frame
            // and then goes idle in ROULETTE.
            unitMoveObject.SetMoveValueForGameObjectScale( SE.Utility.MovePosition.MoveState.MoveLinier, partsObj[PARTS_ROOT], new Vector2( 0, 0), new Vector2( 1.0f, 1.0f), MOVE_TIME );
            state = State.ROULETTE_IN_WAIT;
            break;

        case State.ROULETTE_IN_WAIT:
            if ( unitMoveObject.IsMoveEnd() == true ) {
                state = State.ROULETTE;
            } else {
                unitMoveObject.CalcMoveValueGameObjectScale();
            }
            break;

        case State.ROULETTE_OUT:
            // The root shrinks from 1 to 0. ROULETTE_OUT_WAIT then finishes the window.
            unitMoveObject.SetMoveValueForGameObjectScale( SE.Utility.MovePosition.MoveState.MoveLinier, partsObj[PARTS_ROOT], new Vector2( 1.0f, 1.0f ), new Vector2( 0, 0 ), MOVE_TIME );
            state = State.ROULETTE_OUT_WAIT;
            if ( SceneMain.GetInstance() != null ) {
                SceneMain.GetInstance().rewriteInformation();
            }
            break;

        case State.ROULETTE_OUT_WAIT:
            if ( SceneMain.GetInstance() != null ) {
                SceneMain.GetInstance().rewriteInformation();
            }
            if ( unitMoveObject.IsMoveEnd() == true ) {
                state = State.SCENE_END;
                // This hides the backdrop Image that MakeRouletteWindow enabled, then destroys the
                // window. SCENE_END makes IsActiveAndEnabled return false.
                transform.parent.GetComponent<Image>().enabled = false;
                Destroy( this.gameObject );
            } else {
                unitMoveObject.CalcMoveValueGameObjectScale();
            }
            break;

        case State.ROULETTE:
            SceneMain.GetInstance().rewriteInformation();

            break;

        case State.ROULETTE_EFFECT:
            // The start-on part replaces the start button while the wheel spins.
            effectStatus      = 0;
            effectCount       = 0;
            effectVec  = 0.0f;
            effectAcc = 4.0f;
            partsObj[PARTS_START_ON].SetActive( true );
            partsObj[PARTS_START_OFF].SetActive( false );
            state       = State.ROULETTE_EFFECT_WAIT;
            // The stop angle is 60 degrees before the target, wrapped into 0..359. For example, a
            // target of 0 gives 300. The slowdown in phase 2 covers exactly those 60 degrees.
            effectStopAngle = effectEndAngle - 60;
            if ( effectStopAngle < 0)
            {
                effectStopAngle += 360;
            }
            
            break;

        case State.ROULETTE_EFFECT_WAIT:
            switch( effectStatus ) {
            // 高速回転
            case 0:
                {
                    // Phase 0 runs 6 frames, with speed 4, 8, ..., 24 degrees per frame.
                    effectVec = effectVec + effectAcc;
                    effectAngle = effectAngle + effectVec;
                    effectCount++;
                    if ( effectCount>5 ){
                        effectStatus    = 1;
                        effectCount     = 0; 
                    }
                    break;
                }
            // 等速回転
            case 1:
                {
                    // Phase 1 spins at a constant 24 degrees per frame and keeps the angle in
                    // 0..359. After more than 20 frames, it snaps to the stop angle on the first
                    // frame the angle is at or below it.
                    effectAngle = effectAngle + effectVec;
                    effectAngle %= 360;

                    effectCount++;
                    if ( effectCount>20 ){
                        if ( effectStopAngle >= effectAngle ){
                            effectAngle = effectStopAngle;
                            effectStatus    = 2;
                            effectCount     = 0;
                            effectAcc       = -4.0f;
                        }
                    }
                    break;
                }

            case 2:
                // Phase 2 decelerates over 6 frames: 20+16+12+8+4+0 = 60 degrees. This lands the
                // wheel on effectEndAngle and then opens the popup.
                effectVec = effectVec + effectAcc;
                effectAngle = effectAngle + effectVec;
                effectCount++;
                if ( effectCount>5 ){
                    state = State.ROULETTE_POPUP;
                    effectStatus = 3;
                    effectCount = 0; 
                }
                break;
            }

            // The computed angle is written to the wheel every frame of the spin, including the
            // frame that ends it.
            vec = partsObj[PARTS_CIRCLE].transform.eulerAngles;
            vec.z = effectAngle;
            partsObj[PARTS_CIRCLE].transform.eulerAngles = new Vector3( vec.x, vec.y, vec.z );

            break;

        case State.ROULETTE_POPUP:
            popupObject = PopupWindow.MakePopupWindow( SceneMain.GetInstance().rootObj.transform );
            string itemName = string.Empty;
            // The label depends on the won item's type and id. An item id that is not listed, or
            // an unlisted type, leaves the name empty.
            switch( mstGachaItem.item_type ) {
            case Define.ITEM_TYPE_ITEM:
                if ( mstGachaItem.item_id == Define.ITEM.EXP_POTION ) {
                    itemName = ( "回復薬" );
                } else if ( mstGachaItem.item_id == Define.ITEM.SPIN ) {
                    itemName = "ルーレットチケット";
                } else if ( mstGachaItem.item_id == Define.ITEM.AP_POTION ) {
                    itemName = "AP回復薬";
                } else {
                    itemName = string.Empty;
                }
                break;
            case Define.ITEM_TYPE_GAME_JEWEL:
                itemName = "ジュエル";
                break;
            case Define.ITEM_TYPE_MATERIAL:
                itemName = "資材";
                break;
            case Define.ITEM_TYPE_ORB:
                itemName = "成長のカギ";
                break;
            }
            popupObject.Initialize( string.Empty + itemName + "\n" + mstGachaItem.gacha_output_num + "個を入手しました", PopupWindow.PopupType.OkOnly, PopupWindow.Message_ID.INFOMATION, 0, null, string.Empty );

            state = State.ROULETTE_POPUP_WAIT;
            break;

        case State.ROULETTE_POPUP_WAIT:
            // When the popup closes, it is destroyed and the back button is enabled again. The
            // start button returns only if spin tickets remain; otherwise the start-on part stays
            // shown.
            if ( popupObject.IsActiveAndEnabled() == false ) {
                Destroy( popupObject.gameObject );
                partsObj[PARTS_BACK].GetComponent<Button>().interactable = true;
                // チケットチェック
                DataBase.UsrItem ticket = UserParameter.Instance.GetItemId( Define.ITEM.SPIN );
                if ( ticket.item_num != 0 ) {
                    partsObj[PARTS_START_ON].SetActive( false );
                    partsObj[PARTS_START_OFF].SetActive( true );
                }
                state = State.ROULETTE;
            }
            break;
        }
    }

    // 初期化処理
    public void Initialize() {
        const int addSize = 48;
        // The window begins hidden at zero scale, so the first Update scales it in from nothing.
        state       = State.ROULETTE_IN;
        // 与えられたルーレットチケットの取得とルーレットチケットの数値生成
        RectTransform rt = partsObj[PARTS_ROOT].GetComponent<RectTransform>();
        rt.localScale = new Vector2( 0.0f, 0.0f );

        DataBase.UsrItem ticket = UserParameter.Instance.GetItemId( Define.ITEM.SPIN );

        const FontManager.DispState dispPos = FontManager.DispState.RIGHT;
        // フォントマネージャーの読み込みおよびセット
        GameObject        obj;
 
        if ( prefab_font_resource == null ) {
            prefab_font_resource = ( GameObject )Resources.Load( PREFAB_FONT_PATH );
        }


        obj = Instantiate( prefab_font_resource );
        rt = partsObj[PARTS_COUNT].GetComponent<RectTransform>();
	Vector2 offset = rt.sizeDelta;
        // The count text is placed from the left edge of the count part, moved right by 48/4 = 12.
        // For example, a width of 200 gives an x offset of -88.
        offset.x = -(offset.x / 2) + (addSize / 4);
        offset.y = 0;
        obj.transform.SetParent( partsObj[PARTS_COUNT].transform, false );

        FMobject = obj.GetComponent< FontManager >();
        FMobject.Initialize( 3, addSize, offset, dispPos );
        FMobject.SetFontColor( 2 );
        // A missing ticket record is shown as 0.
        if ( ticket != null ) {
            FMobject.SetFigureLong( ticket.item_num );
        } else {
            FMobject.SetFigureLong( 0 );
        }
        partsObj[PARTS_BACK].GetComponent<Button>().interactable = true;
        is_connect = false;
        err_result = null;
    }

    // 実行ボタンを押下
    public void onExecButtonClick() {
        // Only the idle state accepts the press, so a second spin cannot start during a request or
        // an animation. Back stays disabled until the result popup closes.
        if ( state == State.ROULETTE ) {
            SoundManager.Instance.playSE( SoundDefine.SE_OK );
            state = State.ROULETTE_COM;
            partsObj[PARTS_BACK].GetComponent<Button>().interactable = false;
        }
    }

    // もどるボタンを押下
    public void onBackButtonClick() {
        // Leaving is allowed only from the idle state.
        if ( state == State.ROULETTE ) {
            SoundManager.Instance.playSE( SoundDefine.SE_CANCEL );
            state = State.ROULETTE_OUT;
        }
    }

    public bool IsActiveAndEnabled() {
        if ( state == State.SCENE_END ) {
            return( false );
        }
        return( true );
    }

    private void RouletteStart() {
        is_connect = true;
        err_result = null;
        // The error callback is registered before the request is sent. The success callback clears
        // it again.
        ServerControl.Instance.SetErrorCallBack
        (
            ( DataBase.DB_Result res ) => {
                // A null result is recorded as rc -1. Every error path sets state to NONE and
                // stores err_result, which stops Update.
                if ( res == null ) {
                    Debug.Log( this.ToString() + " : rc" + "-1" );
                    state = State.NONE;
                    err_result = new DataBase.DB_Result();
                    err_result.rc = -1;
                } else {
                    Debug.Log( this.ToString() + " : rc" + res.rc.ToString() + " " + res.err );
                    if ( res.rc != 6 ) {
                        state = State.NONE;
                    } else {
                        state = State.NONE;
                    }
                    err_result = res;
                }
                is_connect = false;
            }
        );
        int tutorial_id = UserParameter.Instance.GetEntry().tutorial_id;
        ServerControl.Instance.ExecuteAndRegisterGacha( 
            200001, 
            1, 
            0, 
            0, 
            UserParameter.Instance.addMaterial,
            tutorial_id,
            null,
            ( string jsonStr ) => {
                DataBase.DB_Result res = SE.Utility.Json.Deserialize< DataBase.DB_Result >( jsonStr );
                Debug.Log( "gacha success!!" );
                purchase_gacha_res = SE.Utility.Json.Deserialize< DataBase.DB_Result >( jsonStr );

                gacha_item_res = SE.Utility.Json.Deserialize< DataBase.ExecuteAndRegisterGacha_Res >( jsonStr );

                // The first entry of usr_entry, or null, replaces the user's entry. The item list,
                // when present, updates the stored items.
                if ( gacha_item_res.usr_entry != null ) {
                    usrEntry = gacha_item_res.usr_entry[ 0 ];
                } else {
                    usrEntry = null;
                }

                // The pending material amount was sent with the request, so it is reset to 0 here.
                UserParameter.Instance.addMaterial = 0;
                UserParameter.Instance.SetEntry( usrEntry );
                if ( gacha_item_res.item_list != null ) {
                    UserParameter.Instance.SetItem( gacha_item_res.item_list );
                }
                if ( SceneMain.GetInstance() != null ) {
                    SceneMain.GetInstance().reloadUsrEntry();
                }

                Debug.Log( "gacha save!!" );
                // The wheel target is 45 degrees for each master entry listed before the one that
                // matches the won item. For example, the third entry gives 90. If nothing matches,
                // mstGachaItem keeps its previous contents.
                DataBase.MstGachaItem[] item_param = Parameter.Instance.GetGachaItem( gacha_item_res.gacha_item[ 0 ].gacha_item_id );
                effectEndAngle = 0;
                foreach( DataBase.MstGachaItem data in item_param ) {
                    if ( 
                        data.item_type == gacha_item_res.gacha_item[ 0 ].item_type &&
                        data.item_id == gacha_item_res.gacha_item[ 0 ].item_id &&
                        data.gacha_output_num == gacha_item_res.gacha_item[ 0 ].gacha_output_num 
                    ) {
                            mstGachaItem.item_type          = data.item_type;
                            mstGachaItem.item_id            = data.item_id;
                            mstGachaItem.gacha_output_num   = data.gacha_output_num;
                        break;
                    }
                    effectEndAngle += 45;
                }

                // The ticket count is shown again after the spin used a ticket.
                UsrItem ticket = UserParameter.Instance.GetItemId( Define.ITEM.SPIN );
                if ( ticket != null ) {
                    FMobject.SetFigureLong( ticket.item_num );
                } else {
                    FMobject.SetFigureLong( 0 );
                }
                // Switching to ROULETTE_EFFECT starts the spin animation in the next Update.
                state = State.ROULETTE_EFFECT;
                ServerControl.Instance.SetErrorCallBack( null );
                is_connect = false;
                err_result = null;
            }
        );
    }
}
