/*
 * Runs Google Play in-app purchases as a per-frame state machine on a persistent singleton
 * component, reporting each purchase to the game server before it is consumed. Buy stores the
 * product id and starts at the billing support check. After that, UpdateAndroid issues one SDK or
 * server call per action state and parks in the matching WAIT state, and the GoogleIABManager
 * event handlers or server callbacks move the state on. The order is: init, query inventory,
 * consume leftover purchases, purchase, save the receipt through SaveManager with finish false,
 * report it via PurchaseChargingMoney, then consume the bought product. A saved receipt still
 * marked unfinished is sent again by Initialize or RegistPurchaseConnect.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

using UnityEngine;

using SE;
using SE.NetClient;
using SE.Utility;
using System.Security.Cryptography;
using Prime31;


namespace PM {
public class PurchaseManager2 : MonoBehaviour {

    /// <summary>
    /// Each action state is entered once: UpdateAndroid performs its call and moves to the matching
    /// WAIT state, which does nothing until a handler or callback assigns a new state.
    /// </summary>
    public enum State {
        NONE,
        MY_SERVER_CONNECT,
        MY_SERVER_CONNECT_WAIT,
        MY_SERVER_CONNECT_ERR_DIALOG,
        MY_SERVER_CONNECT_ERR_DIALOG_WAIT,

        BUILING_SUPPORT_CHECK,
        BUILING_SUPPORT_CHECK_WAIT,

        GET_ITEM_LIST,
        GET_ITEM_LIST_WAIT,

        CONSUME_CHECK,
        CONSUME,
        CONSUME_WAIT,

        BUY,
        BUY_WAIT,
        BUY_AFTER_CONSUME,
        BUY_AFTER_CONSUME_WAIT,

        ERROR_DIALOG,
        ERROR_DIALOG_WAIT,
        ERROR,
    };

    /// <summary>
    /// Cached, but the Instance getter still runs FindObjectOfType again on every access.
    /// </summary>
    private static PurchaseManager2 instance = null;

    public SaveManager<PurchaseSaveData> sm;

    private bool     initialized = false;

    private string   server_folder = string.Empty;

    private State    state      = State.NONE;
    /// <summary>
    /// State taken after a server report succeeds, or after a consume succeeds when no purchase has
    /// just been made; set to NONE, CONSUME_CHECK or BUY_AFTER_CONSUME.
    /// </summary>
    private State    next_state = State.NONE;

    private string  buy_product_id = string.Empty;
    /// <summary>
    /// Set by purchaseSucceededEvent, and cleared only by Buy; the consume handlers use it to tell
    /// the post-purchase consume (ends at NONE) from the pre-purchase cleanup (goes to next_state).
    /// </summary>
    private bool    buy_success         = false;
    private bool    is_buy_cancel  = false;
    private bool    billing_supported = false;

    /// <summary>
    /// Last server response; the retry dialog reads its rc, err and err_p, so it must be set before
    /// MY_SERVER_CONNECT_ERR_DIALOG runs.
    /// </summary>
    private DataBase.PurchaseChargingMoney_Res pcm_res = null;

    /// <summary>
    /// True while the server report is in flight; it stays true when rc 6 leads to the retry
    /// dialog, and becomes false only after OK there.
    /// </summary>
    private bool            is_connect = false;
    private DataBase.DB_Result       err_result = null;

    private List<GooglePurchase> receive_g_purchases = new List<GooglePurchase>();
    private List<GoogleSkuInfo> receive_g_skus = new List<GoogleSkuInfo>();


	/// <summary>
	/// When no component exists, a new one is made, kept across scene loads and initialized; a
	/// component already in the scene is returned without calling Initialize here.
	/// </summary>
	public static PurchaseManager2 Instance {
		get {
			instance = (PurchaseManager2)FindObjectOfType( typeof( PurchaseManager2 ) );
			if( instance == null ){
				GameObject go = new GameObject( "PurchaseManager2", typeof( PurchaseManager2 ) );
				instance = go.GetComponent< PurchaseManager2 >();
				DontDestroyOnLoad( go );
				instance.Initialize();
			}
			return instance;
		}
	}
	
    public bool IsConnect(){
        return is_connect;
    }

    public DataBase.DB_Result GetErrResult(){
        return err_result;
    }

    /// <summary>
    /// Forces idle from any state, including ERROR, so Buy can be called again; SDK events still
    /// pending afterwards can set a new state.
    /// </summary>
    public void ClearConnect(){
        is_connect = false;
        err_result = null;

        state = State.NONE;
    }

    /// <summary>
    /// When the last saved purchase was never confirmed by the server, it starts a report with
    /// next_state NONE, so the purchase is only reported and not consumed here.
    /// </summary>
    public void Initialize(){

        sm = new SaveManager< PurchaseSaveData >( Application.persistentDataPath + "/" + server_folder, "purchasesavedata.bin" );//ディレクトリ名,セーブファイル名
        sm.Load();

        GoogleIAB.enableLogging( true );
        GoogleIAB.setAutoVerifySignatures( true );
		
        if( !sm.savedata.finish ){
            state      = State.MY_SERVER_CONNECT;
            next_state = State.NONE;
		}else{
			//通信でエラー終了しているものはここで解除する
            state = State.NONE;
		}

        initialized = true;
    }

	public bool IsInitialized() {
		return initialized;
	}

	/// <summary>
	/// True once billing has reported that it is supported (billingSupportedEvent).
	/// </summary>
	public bool IsEnablePurchase() {
        return billing_supported;
    }

	/// <summary>
	/// Any state but NONE counts as running, ERROR included, and Buy is ignored until ClearConnect
	/// returns the state to NONE.
	/// </summary>
	public bool	IsRunning() {
        if( state != State.NONE ) return true;

        return false;
    }

	public bool IsError() {
        if( state == State.ERROR ) return true;

        return false;
    }

	public bool IsBuyCancel() {
        return is_buy_cancel;
    }

    /// <summary>
    /// With no save manager, this reports complete rather than pending.
    /// </summary>
    public bool IsPurchaseComplete(){
        if( sm == null ) return true;
        if( sm.savedata.finish ) return true;

        return false;
    }

    /// <summary>
    /// Overwrites whatever state is current to resend an unconfirmed saved purchase.
    /// </summary>
    public void RegistPurchaseConnect(){
        if( sm == null ) return;
        if( sm.savedata.finish ) return;

        state = State.MY_SERVER_CONNECT;
        next_state = State.NONE;
    }

    public void Update() {
        UpdateAndroid();
	}

    public void UpdateAndroid() { 
		switch( state ) {
		case State.NONE:
			break;

        //自サーバへの対象アイテム購入課金通知
		case State.MY_SERVER_CONNECT:
            // The WAIT state is set before the call, so a callback that sets the state during
            // BuyCommitAndroid is not overwritten afterwards.
            state = State.MY_SERVER_CONNECT_WAIT;
            BuyCommitAndroid();
			break;

		case State.MY_SERVER_CONNECT_WAIT:

			break;

        //エラーリトライ選択ダイアログ：エラー詳細の表示
		case State.MY_SERVER_CONNECT_ERR_DIALOG:
            state = State.MY_SERVER_CONNECT_ERR_DIALOG_WAIT;
		    // Only reached after a server reply with rc 6, so pcm_res is set; OK gives up into
		    // ERROR, and the other choice sends the report again.
		    CommonObject.Instance.OpenConnectErrorPopup( 
                    string.Empty,
                    0,
                    pcm_res.rc,
                    pcm_res.err,
                    pcm_res.err_p,
                    ServerControl.Instance.ServerTime,
                    delegate() {
		                if( CommonObject.popupResult == "OK" ){
                            //OKが押された
                            state = State.ERROR;
                            is_connect = false;
                        }else{
                            //キャンセルが押された
                            state = State.MY_SERVER_CONNECT;
                        }
                    }
            );
			break;
        case State.MY_SERVER_CONNECT_ERR_DIALOG_WAIT:
            break;

        //ビリング対応可能か確認
		case State.BUILING_SUPPORT_CHECK:
            state = State.BUILING_SUPPORT_CHECK_WAIT;
            UnityEngine.Debug.Log( "State.BUILING_SUPPORT_CHECK" );
		    // The result arrives as billingSupportedEvent (to GET_ITEM_LIST) or
		    // billingNotSupportedEvent (to ERROR_DIALOG).
		    GoogleIAB.init( purchasedata_class.key );
			break;
		case State.BUILING_SUPPORT_CHECK_WAIT:
			break;

        //商品一覧を取得
		case State.GET_ITEM_LIST:
            UnityEngine.Debug.Log( "State.GET_ITEM_LIST" );
            // queryInventorySucceededEvent later replaces both lists with the ones the SDK
            // returns.
            receive_g_purchases.Clear();
            receive_g_skus.Clear();
            GoogleIAB.queryInventory( purchasedata_class.skus_android );
            state = State.GET_ITEM_LIST_WAIT;
			break;
		case State.GET_ITEM_LIST_WAIT:
			break;

        //未消費商品のチェック
		case State.CONSUME_CHECK:
            UnityEngine.Debug.Log( "State.CONSUME_CHECK" );
            if( receive_g_purchases != null ){
                UnityEngine.Debug.Log( "AAAA purchases count : " + receive_g_purchases.Count );
                // For example, two unconsumed purchases lead to CONSUME with next_state
                // CONSUME_CHECK; a consume success clears the list, so the next check sees zero
                // and goes to BUY.
                if( receive_g_purchases.Count > 0){
                    //未消費商品がある
                    state      = State.CONSUME;
                    next_state = State.CONSUME_CHECK;
                }
                else {
                    //未消費商品がない場合は購入可能な状態
                    state = State.BUY;
                }
            }else{
                state = State.ERROR;
            }
            break;
		case State.CONSUME:
            UnityEngine.Debug.Log( "State.CONSUME" );
            state = State.CONSUME_WAIT;
            //未消費の商品一覧をアイテムコードに変換する
            string[] temp_str = new string[ receive_g_purchases.Count ];
            for( int i=0; i< receive_g_purchases.Count; i++ ){
                temp_str[ i ] = receive_g_purchases[ i ].productId;
            }
            GoogleIAB.consumeProducts( temp_str );
			break;
		case State.CONSUME_WAIT:
			break;

        //商品の購入
		case State.BUY:
            UnityEngine.Debug.Log( "State.BUY" );
		    state = State.BUY_WAIT;
            // Completion arrives as purchaseSucceededEvent or purchaseFailedEvent.
            GoogleIAB.purchaseProduct( buy_product_id );
			break;
		case State.BUY_WAIT:
			break;

        case State.BUY_AFTER_CONSUME:
            state = State.BUY_AFTER_CONSUME_WAIT;
            // Reached through next_state only after the server accepted the report; buy_success is
            // true here, so both consume outcomes end at NONE.
            GoogleIAB.consumeProduct( buy_product_id );
            break;
        case State.BUY_AFTER_CONSUME_WAIT:
            break;

        //エラーダイアログ
		case State.ERROR_DIALOG:
            state = State.ERROR_DIALOG_WAIT;
		    // This generic popup passes rc -1; the non-OK choice restarts from the billing check,
		    // which queries again and consumes leftovers before buying again.
		    CommonObject.Instance.OpenConnectErrorPopup( 
                    string.Empty,
                    0,
                    -1,
                    string.Empty,
                    string.Empty,
                    ServerControl.Instance.ServerTime,
                    delegate() {
		                if( CommonObject.popupResult == "OK" ){
                            state = State.ERROR;
                        }else{
                            //ビリング対応可能か確認からやり直し
                            state = State.BUILING_SUPPORT_CHECK;
                        }
                    }
            );
			break;
        case State.ERROR_DIALOG_WAIT:
            break;
        case State.ERROR:
            UnityEngine.Debug.Log( "State.ERROR" );
			break;
		}
	}

	/// <summary>
	/// Ignored unless idle; the cancel and success flags are reset for this attempt.
	/// </summary>
	public void Buy( string product_id ) {
        if( state != State.NONE ) return;

        buy_product_id = product_id;
		state = State.BUILING_SUPPORT_CHECK;
        is_buy_cancel = false;
        buy_success = false;
        UnityEngine.Debug.Log("Call Buy");
        UnityEngine.Debug.Log("product_id : " + product_id);
    }

    void OnEnable() {
        OnEnableAndroid();
    }

    void OnDisable() {
        OnDisableAndroid();
    }

    /// <summary>
    /// Every handler added here is removed in OnDisableAndroid, so re-enabling the component does
    /// not make handlers run twice.
    /// </summary>
    void OnEnableAndroid() {
        // Listen to all events
		GoogleIABManager.billingSupportedEvent            += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent        += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent    += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent       += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent          += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent             += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent   += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent      += consumePurchaseFailedEvent;
    }

    void OnDisableAndroid() {
        // Remove all event handlers
		GoogleIABManager.billingSupportedEvent            -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent         -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent     -= queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent        -= queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent  -= purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent           -= purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent              -= purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent    -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent       -= consumePurchaseFailedEvent;
    }

    /// <summary>
    /// The first event that moves the flow on from BUILING_SUPPORT_CHECK_WAIT.
    /// </summary>
    private void billingSupportedEvent()
    {
        UnityEngine.Debug.Log( "-> billingSupportedEvent()" );
        billing_supported = true;
        state = State.GET_ITEM_LIST;
    }


    private void billingNotSupportedEvent( string error )
    {
        UnityEngine.Debug.Log( "-> billingNotSupportedEvent()\nerror : " + error );
        state = State.ERROR_DIALOG;
    }


    /// <summary>
    /// After the old lists are cleared, the fields point at the SDK's own lists, so later Clear
    /// calls in this class act on those lists.
    /// </summary>
    private void queryInventorySucceededEvent( List<GooglePurchase> qpurchases, List<GoogleSkuInfo> qskus )
    {
        UnityEngine.Debug.Log("-> queryInventorySucceededEvent()");

        receive_g_purchases.Clear();
        receive_g_skus.Clear();

        receive_g_purchases = qpurchases;
        receive_g_skus = qskus;

        UnityEngine.Debug.Log( "purchases count : " + receive_g_purchases.Count );
        int cc = 0;
        foreach( GooglePurchase gp in receive_g_purchases ){
            UnityEngine.Debug.Log( cc.ToString() + " : " +  gp.ToString() );
            cc++;
        }

        Utils.logObject( qpurchases );
        Utils.logObject( qskus );

        //未消費商品のチェックへ
        state = State.CONSUME_CHECK;
    }


    private void queryInventoryFailedEvent( string error )
    {
        UnityEngine.Debug.Log( "-> queryInventoryFailedEvent()\nerror : " + error );
        state = State.ERROR_DIALOG;
    }


    /// <summary>
    /// Only logs; the flow keeps waiting in BUY_WAIT for the success or failure event.
    /// </summary>
    private void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
    {
        UnityEngine.Debug.Log("-> purchaseCompleteAwaitingVerificationEvent()");
    }


    /// <summary>
    /// The receipt is written to disk with finish false before the server is contacted, so an
    /// interrupted report is resent by Initialize; the product is consumed only after the server
    /// accepts it.
    /// </summary>
    private void purchaseSucceededEvent( GooglePurchase purchase )
    {
        UnityEngine.Debug.Log("-> purchaseSucceededEvent()");

        sm.savedata.id = purchase.productId;
        sm.savedata.mflag = 2;//Google Play
        sm.savedata.receipt = purchase.originalJson;
        sm.savedata.signature = purchase.signature;
        sm.savedata.buydate = GetNowDateTime();
        sm.savedata.finish = false;
        sm.Save();
		
        state = State.MY_SERVER_CONNECT;
        next_state = State.BUY_AFTER_CONSUME;//BUY_AFTER_CONSUMEをメインスレッドで実行させるため
        buy_success = true;
    }


    private void purchaseFailedEvent( string error, int response )
    {
        UnityEngine.Debug.Log( "response = " + response );
        UnityEngine.Debug.Log("-> purchaseFailedEvent()\nerror : " + error );
        // A cancel goes straight back to idle with no dialog, and IsBuyCancel then reports true;
        // any other response opens the error dialog.
        if( response == -1005 ){//User Cancelled
            is_buy_cancel = true;
            state = State.NONE;
        }else{
            state = State.ERROR_DIALOG;
        }
    }


    /// <summary>
    /// The cleared list makes the next CONSUME_CHECK see no leftovers.
    /// </summary>
    private void consumePurchaseSucceededEvent( GooglePurchase purchase )
    {
        UnityEngine.Debug.Log("-> consumePurchaseSucceededEvent()");
        receive_g_purchases.Clear();
        if( !buy_success ){
            state = next_state;
        }else{
            state = State.NONE;
        }
    }


    /// <summary>
    /// A failed cleanup before buying opens the error dialog; after a purchase the failure is
    /// ignored, because the server has already recorded it.
    /// </summary>
    private void consumePurchaseFailedEvent( string error )
    {
        UnityEngine.Debug.Log("-> consumePurchaseFailedEvent()\nerror : " + error );
        if( !buy_success ){
            state = State.ERROR_DIALOG;
        }else{
            state = State.NONE;
        }
    }


    /// <summary>
    /// Registers an error callback, then sends the saved purchase; the success path and the error
    /// path each clear the callback when they finish.
    /// </summary>
    private void BuyCommitAndroid() {

        is_connect = true;

        err_result = null;

        ServerControl.Instance.SetErrorCallBack( delegate( DataBase.DB_Result res ) {  
            // A null error is replaced by a result with rc -1, so GetErrResult always has a code
            // after a transport error.
            if( res == null ){
                UnityEngine.Debug.Log( this.ToString() + " : rc-1" );
                err_result = new DataBase.DB_Result();
                err_result.rc = -1;
            }else{
                switch( res.rc ){
                    //recvTimeout
                    case 1:
                        break;

                    //socket.Connect
                    case 2:
                        break;

                    //connection.GetResponse
                    case 3:
                        break;

                    case 4:
                        break;

                    //ReadTimeout
                    case 5:
                        break;

                    //ReadTimeout BOODY
                    case 6:
                        break;

                    //ReadTimeout HEADER
                    case 7:
                        break;

                    case 8:
                        break;

                    //CRC
                    case 9:
                        break;

                    //LENGTH
                    case 10:
                        break;
                }
                UnityEngine.Debug.Log( this.ToString() + " : rc" + res.rc + " " + res.err );
                // Whatever its rc, every transport error is stored and leads to ERROR_DIALOG, with
                // is_connect cleared.
                err_result = res;
            }
            ServerControl.Instance.SetErrorCallBack( null );

            is_connect = false;
            state = State.ERROR_DIALOG;

        }  );

        ServerControl.Instance.PurchaseChargingMoney(
                sm.savedata.id,
                sm.savedata.mflag,
                sm.savedata.receipt,
                sm.savedata.signature,
                sm.savedata.buydate,
                "Purchase",
                delegate( string jsonStr ) {  

                    // rc 0 marks the save finished and applies usr_entry; rc 6 opens the retry
                    // dialog; any other rc opens the error dialog.
                    pcm_res = Json.Deserialize< DataBase.PurchaseChargingMoney_Res >( jsonStr );

                    UnityEngine.Debug.Log( "purchase success!!" );

                    if( pcm_res.rc == 0 ){
                        //自サーバへの対象アイテム購入課金通知の通信が成功したら保存終了フラグを立てる
                        sm.savedata.finish = true;
                        sm.Save();

                        //ユーザパラメータの設定
                        if( pcm_res.usr_entry != null ){
                            UserParameter.Instance.SetEntry( pcm_res.usr_entry );
                        }

                        // After a new purchase this is BUY_AFTER_CONSUME; after a resend from
                        // Initialize or RegistPurchaseConnect it is NONE, which ends the flow.
                        state = next_state;
                        is_connect = false;
                    }else if(pcm_res.rc == 6){
                        //エラーリトライ選択ダイアログへ
                        state = State.MY_SERVER_CONNECT_ERR_DIALOG; 
                    } else {
                        //エラーダイアログへ
                        state = State.ERROR_DIALOG;
                        is_connect = false;
                    }

                    ServerControl.Instance.SetErrorCallBack( null );
                }  
        );
        
    }

    /// <summary>
    /// Handlers are removed before the billing service is unbound, so no event reaches this object
    /// afterwards.
    /// </summary>
    void OnApplicationQuit() {
        //この関数が呼ばれた後は何もできない
        UnityEngine.Debug.Log( "-> OnApplicationQuit" );
        OnDisable();

        GoogleIAB.unbindService();
    }

    /// <summary>
    /// Uses server time rather than device time, as a 24-hour, zero-padded string.
    /// </summary>
    private string GetNowDateTime() {
        DateTime dt = ServerControl.Instance.ServerTime;
        string r = dt.ToString( "yyyy-MM-dd HH:mm:ss" );
        return r;
    }

    private string GetBuyDate(){
        return sm.savedata.buydate;
    }
}

}
