/*
 * Runs the title screen as a per-frame state machine in which onUpdate advances the state field.
 * The sequence is fade-in, a user data sync when an account exists, master data loading and a
 * purchase check, after which the scene idles in MAIN_LOOP. The start, take-over and download
 * buttons move the machine out of MAIN_LOOP into first-play, take-over, recovery or download
 * branches, all of which end in TITLE_END, a fade-out and a StartScene call. Network callbacks
 * write state directly, so each request registers its error callback on ServerControl just before
 * it is sent and clears it once a response arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SceneTitle : SceneBase {
	/// <summary>
	/// States with an empty or waiting case (USER_DATA_SYNC_WAIT, USER_MAKE, MAIN_LOOP, SCENE_END)
	/// are left only through a button handler or a network callback.
	/// </summary>
	public enum State : int{
		NONE = 0,
		FADE_IN,
		USER_DATA_SYNC,
		USER_DATA_SYNC_WAIT,
		MASTER_CHECK,
		MASTER_LOAD,
		VOICE_CHECK,
		VOICE_CHECK_WAIT,
		PURCHASE_CHECK,
		PURCHASE,
		PURCHASE_WAIT,
		USER_MAKE,
		MAIN_LOOP,
		FIRST_PLAY,
		FIRST_PLAY_WAIT,
		TAKE_OVER,
		TAKE_OVER_WAIT,
		TAKE_OVER_BEFORE_WAIT,
		TAKE_OVER_SUCESS_WAIT,
		READ_WAIT,
		RECOVERY_CONNECT,
		DOWNLOAD,
		DOWNLOAD_WAIT,
		INPUT_NAME,
		INPUT_NAME_WAIT,
		TITLE_END,
		TITLE_END_WAIT,
		FADE_WAIT,
		SCENE_END_START,
		SCENE_END,
	};

	/// <summary>
	/// Starts at NONE; onCreate jumps to FADE_IN when fading is available, otherwise the NONE case
	/// keeps retrying each frame.
	/// </summary>
	private State state = State.NONE;
	private Coroutine m_corCreateID = null;
	private Coroutine m_corReloadUser = null;

	public GameObject	push_obj = null;
	/// <summary>
	/// Indices used by this class: 0 is the PolicyWin, 1 the UsrIdWin, 2 the now-loading object, 3
	/// the UsrIdSuccess window.
	/// </summary>
	public GameObject[] subMenu = null;
	private PolicyWin	policyWin = null;
	private UsrIdWin	takingOverWin = null;
	private UsrIdSuccess	takingOverSuccessWin = null;
	public InputName	inputNameObj = null;
	public Text[] textObj = null;
	public GameObject	rootObj = null;
	/// <summary>
	/// Set only by MakeEnd2 after a new account is created; SCENE_END_START checks it before the
	/// saved suspend parameters.
	/// </summary>
	bool OpeningFlag = false;
	private Download downloadObj = null;

	private DataBase.UsrEntry usrEntry = null;

	/// <summary>
	/// Sub-state that onUpdate steps only while state is RECOVERY_CONNECT.
	/// </summary>
	private enum RecoveryState {
		NONE,
		BUILD_TOWER_CONNECT_START,
		BUILD_TOWER_CONNECT_WAIT,
		BUILD_TOWER_CONNECT_END
	}
	private RecoveryState recovery_state = RecoveryState.NONE;
	/// <summary>
	/// True from the moment the GetItem request is sent until its success callback runs;
	/// BUILD_TOWER_CONNECT_WAIT polls it.
	/// </summary>
	private bool is_recovery_connect = false;

	public GameObject mask_obj = null;

	/// <summary>
	/// Set from the master load; while true, TapStart restarts the machine at NONE and
	/// TakingOverButton does nothing.
	/// </summary>
	private bool is_old_app = false;

	//**************************************************
	//関数定義
	//**************************************************
	protected override void onCreate() {
		// The queue, loaders and connect state are cleared first so no request or indicator from
		// the previous scene carries into the title.
		Module.GetInstance().SideMaskEnabled();
		textObj[0].text = "version 1.0.1";
		SE.NetClient.ServerControl.Instance.AllDelQueue();
		//演出用NowLoading OFF
		Module.GetInstance().HideNowLoading(Define.NOW_LOADING_SERVER);
		Module.GetInstance().HideNowLoading(Define.NOW_LOADING_SCENE);
		Module.GetInstance().HideNowLoading(Define.NOW_LOADING_OTHER);
		SE.NetClient.ServerControl.Instance.ForceConnectStateClear();
		push_obj.SetActive(false);

		// UserID 0 means no account exists yet, so fixed defaults are used instead of saved
		// options.
		if(UserParameter.Instance.UserID == 0){
			SoundManager.Instance.bgmGlobalVolume = 1f;
			SoundManager.Instance.seGlobalVolume = 0.33333334f;
			SoundManager.Instance.voiceGlobalVolume = 1.0f;
		}else{
			DataBase.UsrOption[] result = new DataBase.UsrOption[1];
			result[0] = UserParameter.Instance.GetOption();
			SoundManager.Instance.bgmGlobalVolume = result[0].bgm_volume/100f;
			// Dividing by 300 makes a saved 100 give 0.3333, the same as the default above; a
			// saved 50 gives 0.1667.
			SoundManager.Instance.seGlobalVolume = result[0].se_volume/300f;	// /100.0fと同じになるように調整
			SoundManager.Instance.voiceGlobalVolume = result[0].voice_volume/100f;
		}

		SoundManager.Instance.playBGM(Sound.BGM.ID.MAIN);

		OpeningFlag = false;

		if(Fade.IsCanUseFade()) {
			state = State.FADE_IN;
			Fade.FadeIn();
		}

		// PurchaseManager2の接続状態をクリアします
		PM.PurchaseManager2.Instance.ClearConnect();
	}

	protected override void onUpdate() {
		switch(state) {
			case State.NONE:{
					if(Fade.IsCanUseFade() && Fade.FadeState == Fade.State.NONE) {
						state = State.FADE_IN;
						Fade.FadeIn();
					}
				}
				break;
			case State.FADE_IN:{
					if( ! Fade.IsInEnd() ) {
						return;
					}
					// A missing entry or a zero user_id skips the sync and goes straight to master
					// loading.
					DataBase.UsrEntry entry = UserParameter.Instance.GetEntry();
					if(entry == null || entry.user_id == 0) {
					state = State.MASTER_CHECK;
					} else {
						state = State.USER_DATA_SYNC;
					}
				}
				break;
			case State.USER_DATA_SYNC:
				//強制的に通信終了する為の対策
				UserParameter.Instance.IsForceSync = true;

				// UpdateUserDataSync only registers callbacks; its success callback sets
				// MASTER_CHECK, which is why the WAIT case is empty.
				UpdateUserDataSync();
				state = State.USER_DATA_SYNC_WAIT;
				break;
			case State.USER_DATA_SYNC_WAIT:
				//UpdateUserDataSyncでやっています
				break;
			case State.MASTER_CHECK:
				// dispNowLoading shows subMenu[2]; MASTER_LOAD then polls the result every frame.
				Parameter.Instance.LoadMaster(dispNowLoading);
				state = State.MASTER_LOAD;
				break;
			case State.MASTER_LOAD:
                {
                    var loadError = Parameter.Instance.GetMasterLoadError();
                    // On a load error, the queue and loaders are reset and the state returns to
                    // MASTER_CHECK, so the load is sent again on the next frame for as long as the
                    // error persists.
                    if (loadError != null && loadError.rc != 0)
                    {
                        SE.NetClient.ServerControl.Instance.AllDelQueue();
                        Module.GetInstance().HideNowLoading(Define.NOW_LOADING_SERVER);
                        Module.GetInstance().HideNowLoading(Define.NOW_LOADING_SCENE);
                        Module.GetInstance().HideNowLoading(Define.NOW_LOADING_OTHER);
                        SE.NetClient.ServerControl.Instance.ForceConnectStateClear();
                
                		state = State.MASTER_CHECK;
                    }
                    else if (Parameter.Instance.IsOldAppVersion() == true)
                    {
                        SE.NetClient.ServerControl.Instance.AllDelQueue();
                        Module.GetInstance().HideNowLoading(Define.NOW_LOADING_SERVER);
                        Module.GetInstance().HideNowLoading(Define.NOW_LOADING_SCENE);
                        Module.GetInstance().HideNowLoading(Define.NOW_LOADING_OTHER);
                        SE.NetClient.ServerControl.Instance.ForceConnectStateClear();
                
                		is_old_app = true;
                		state = State.MAIN_LOOP;
                    }
                    else if (Parameter.Instance.IsLoadEnd() == true)
                    {
                        SE.Utility.TemotteRecovery.makeRecoveryTable();
                        SE.NetClient.loadData.Instance.Initialize();
                        
                        is_old_app = false;
                        state = State.VOICE_CHECK;
                    }
                }
				break;
			case State.VOICE_CHECK:
				state = State.VOICE_CHECK_WAIT;
				break;
			// Hides the loader shown by dispNowLoading and reveals the start prompt before the
			// purchase check.
			case State.VOICE_CHECK_WAIT:
				subMenu[2].SetActive(false);	//NowLoading終了
				push_obj.SetActive(true);
				state = State.PURCHASE_CHECK;
				break;
			// Both outcomes end in MAIN_LOOP; only the not-yet-purchased path goes through
			// PURCHASE first.
			case State.PURCHASE_CHECK:
				if( ! PM.PurchaseManager2.Instance.IsPurchaseComplete() ){
					// まだ「購入」をしていない人がココに来ます
					state = State.PURCHASE;
				}else{
					// 既に「購入」している人がココに来ます
					state = State.MAIN_LOOP;
				}
				break;
			case State.PURCHASE:
				// 「購入」してない人は、ココを通ります
				state = State.PURCHASE_WAIT;
				// The connection is cleared before it is registered again, so a retry from
				// PURCHASE_CHECK starts from a fresh connect state.
				PM.PurchaseManager2.Instance.ClearConnect();
				PM.PurchaseManager2.Instance.RegistPurchaseConnect();
				// 動作優先のためにUpdateをここで処理します
				PM.PurchaseManager2.Instance.Update();
				break;
			case State.PURCHASE_WAIT:
				// 動作優先のためにUpdateをここでも処理します
				PM.PurchaseManager2.Instance.Update();

				if( PM.PurchaseManager2.Instance.IsConnect() ){
					// 購入画面から戻ったときに、ここを通ります
					state = State.MAIN_LOOP;
				}else if( PM.PurchaseManager2.Instance.IsError() ){
					state = State.PURCHASE_CHECK;
				}
				break;
			case State.USER_MAKE:
				break;
			case State.READ_WAIT:
				// Reached through MakeEnd once CreateUserID succeeds; MakeEnd2 runs only after
				// ServerControl reports it is connected.
				if(SE.NetClient.ServerControl.Instance.isConnect()) {
					MakeEnd2();
				}
				break;
			case State.MAIN_LOOP:
				break;
			// Entered from TapStart when no account exists; the policy window and input mask are
			// shown together.
			case State.FIRST_PLAY:
				push_obj.SetActive(false);
				policyWin = subMenu[0].GetComponent<PolicyWin>();
				policyWin.Initialize();
				state = State.FIRST_PLAY_WAIT;
				mask_obj.SetActive(true);
				break;
			case State.FIRST_PLAY_WAIT:
				// The choice is read only once the policy window has closed: agreeing moves on to
				// name input, declining restores the title.
				if(!policyWin.IsActiveAndEnabled()) {
					if (policyWin.IsAgree()) {
						state = State.INPUT_NAME;
					}
					else {
						push_obj.SetActive(true);
						state = State.MAIN_LOOP;
						mask_obj.SetActive(false);
					}
				}
				break;
			case State.INPUT_NAME:
				inputNameObj.Initialize();
				state = State.INPUT_NAME_WAIT;
				break;
			case State.INPUT_NAME_WAIT:
				if(!inputNameObj.IsActiveAndEnabled()) {
					if(inputNameObj.IsSuccess()){
						// サーバーに接続
						var nm = inputNameObj.getUserName();
						// On success MakeEnd moves to READ_WAIT; on failure NameError logs and
						// returns the title to MAIN_LOOP.
						m_corCreateID = StartCoroutine( CreateUserID( MakeEnd, NameError, nm ) );
						state = State.USER_MAKE;
					}else{
                    	push_obj.SetActive(true);
						state = State.MAIN_LOOP;
						mask_obj.SetActive(false);
					}
				}
				break;
			case State.TAKE_OVER_BEFORE_WAIT:
				// Waits for the policy window to finish closing so it is not on screen at the same
				// time as the take-over window.
				if(!policyWin.IsActiveAndEnabled()) {
					state = State.TAKE_OVER;
				}
				break;
			case State.TAKE_OVER:
				push_obj.SetActive(false);
				takingOverWin = subMenu[1].GetComponent<UsrIdWin>();
				takingOverWin.Initialize(1);
				state = State.TAKE_OVER_WAIT;
				mask_obj.SetActive(true);
				break;
			case State.TAKE_OVER_WAIT:
				if(!takingOverWin.IsActiveAndEnabled()) {
					// A successful take-over shows the success window; TITLE_END follows once that
					// window closes.
					if(takingOverWin.IsSuccess()) {
						takingOverSuccessWin = subMenu[3].GetComponent<UsrIdSuccess>();
						takingOverSuccessWin.Initialize();
						state = State.TAKE_OVER_SUCESS_WAIT;
					}
					else {
						push_obj.SetActive(true);
						state = State.MAIN_LOOP;
						mask_obj.SetActive(false);
					}
				}
				break;
			case State.TAKE_OVER_SUCESS_WAIT:
				if(!takingOverSuccessWin.IsActiveAndEnabled()) {
					state = State.TITLE_END;
				}
				break;
			case State.RECOVERY_CONNECT:
				{
					// START sends the request and WAIT polls is_recovery_connect. An error
					// callback sets MAIN_LOOP directly and leaves this sub-state at WAIT; TapStart
					// resets it to START, so another tap sends the request again.
					switch(recovery_state) {
					case RecoveryState.NONE:
						break;
					case RecoveryState.BUILD_TOWER_CONNECT_START:
						recovery_connect_build_tower_start();
						recovery_state = RecoveryState.BUILD_TOWER_CONNECT_WAIT;
						break;
					case RecoveryState.BUILD_TOWER_CONNECT_WAIT:
						if(!is_recovery_connect) {
							recovery_state = RecoveryState.BUILD_TOWER_CONNECT_END;
						}
						break;
					case RecoveryState.BUILD_TOWER_CONNECT_END:
						state = State.TITLE_END;
						break;
					}
				}
				break;
			case State.DOWNLOAD:
				state = State.DOWNLOAD_WAIT;
				break;
			case State.DOWNLOAD_WAIT:
				// downloadObj is created by onDownloadButtonClick before DOWNLOAD is entered; the
				// scene ends once that window closes.
				if(!downloadObj.IsActiveAndEnabled()) {
					state = State.TITLE_END;
				}
				break;
			case State.TITLE_END:
				{
					// When checkAllData is true, voice data is loaded first and TITLE_END_WAIT
					// holds the fade until IsLoadData turns false; otherwise the fade-out starts
					// at once.
					if(SE.NetClient.loadData.Instance.checkAllData()) {
						SE.NetClient.loadData.Instance.setVoiceData(nowloadingDispFlag: true);
						state = State.TITLE_END_WAIT;
					}else 
					{
						Fade.FadeOut();
						state = State.FADE_WAIT;} break;
				}
			case State.TITLE_END_WAIT:
				{
					if(!SE.NetClient.loadData.Instance.IsLoadData()) {
						Fade.FadeOut();
						state = State.FADE_WAIT;
					}
					break;
				}
			case State.FADE_WAIT:
				if(Fade.IsOutEnd()) {
					// addMaterial is copied from the suspend parameters only once the fade-out has
					// finished, just before the next scene is chosen.
					UserParameter.Instance.addMaterial = UserParameter.Instance.GetSuspendParameter().addMaterial;
					state = State.SCENE_END_START;
				}
				break;
			case State.SCENE_END_START:
				// A new account from this session goes to "episode"; otherwise a saved opening
				// flag also leads to "episode", and anything else goes to "home".
				if(OpeningFlag) {
					StartScene("episode");
				}
				else {
					SuspendParam sus = UserParameter.Instance.GetSuspendParameter();
					if(sus.OpeningFlag) {
						if(sus.OpeningStep == 0) {
							StartScene("episode");
						} else {
							StartScene("episode");
						}
					}
					else {
						StartScene("home");
					}
				}
				// SCENE_END is idle, so StartScene is called only once.
				state = State.SCENE_END;
				break;
			case State.SCENE_END:
				break;
		}
	}

	/// <summary>
	/// Taps are ignored outside MAIN_LOOP, which keeps a double tap from starting two transitions.
	/// </summary>
	public void TapStart() {
		if(state == State.MAIN_LOOP) {
			SoundManager.Instance.playSE(cs.SE.PUSH_START_BUTTON);
			if(is_old_app == true) {
				state = State.NONE;
				return;
			}
			if(UserParameter.Instance.UserID == 0){
				state = State.FIRST_PLAY;
			}else{
				push_obj.SetActive(false);
				// A nonzero build_tower_connect_status means a build-tower order has not yet been
				// synced; the recovery branch must finish it before the title can end.
				if(UserParameter.Instance.GetSuspendParameter().build_tower_connect_status != 0) {
					state = State.RECOVERY_CONNECT;
					recovery_state = RecoveryState.BUILD_TOWER_CONNECT_START;
				}else{
					state = State.TITLE_END;
				}
			}
		}
	}

	/// <summary>
	/// Restores the title prompt and hides the mask, the same steps NameError takes apart from its
	/// log line.
	/// </summary>
	public void MakeNext(int id) {
		push_obj.SetActive(true);
		state = State.MAIN_LOOP;
		mask_obj.SetActive(false);
	}

	/// <summary>
	/// CreateUserID calls this with 0 on success; the id is not used.
	/// </summary>
	public void MakeEnd(int id) {
		state = State.READ_WAIT;
	}

	/// <summary>
	/// Saves the suspend parameters that make the next scene start the opening from step 0, and
	/// sets OpeningFlag so SCENE_END_START picks "episode".
	/// </summary>
	public void MakeEnd2() {
		//ログイン初回であることを保存
		SuspendParam sus = UserParameter.Instance.GetSuspendParameter();
		sus.OpeningFlag = true;
		sus.NewMapFlag = true;
		sus.BattleMapFlag = false;
		sus.OpeningStep = 0;
		UserParameter.Instance.SetSuspendParameter(sus);
		OpeningFlag = true;
		state = State.TITLE_END;
	}

	/// <summary>
	/// The handler returns unless the state is MAIN_LOOP and the app is not outdated; a tap that
	/// passes goes to TAKE_OVER.
	/// </summary>
	public void TakingOverButton() {
		if(is_old_app == true) {
			return;
		}
		if(state == State.FIRST_PLAY_WAIT && policyWin.IsEnable()==false) {
			return;
		}
		if(state != State.MAIN_LOOP) {
			return;
		}

		SoundManager.Instance.playSE( cs.SE.COMMON_BUTTON2 );
		if(state == State.FIRST_PLAY_WAIT && policyWin.IsActiveAndEnabled()) {
			policyWin.Closed();
			state = State.TAKE_OVER_BEFORE_WAIT;
		}
		else {
			state = State.TAKE_OVER;
		}
	}

	/// <summary>
	/// Switches to DOWNLOAD without checking the current state, and creates the download window
	/// under rootObj for DOWNLOAD_WAIT to poll.
	/// </summary>
	public void onDownloadButtonClick()
	{
		SoundManager.Instance.playSE(cs.SE.PUSH_START_BUTTON );
		state = State.DOWNLOAD;
		downloadObj = Download.makeDownloadWin(rootObj.transform);
	}

	//NowLoadingを有効化する
	void dispNowLoading(int dispMax) {
		subMenu[2].SetActive(true);
	}


	/// <summary>
	/// Any failure, whether a null result or any rc, clears IsForceSync, resets the state to
	/// USER_DATA_SYNC and quits the application. On success, the response text is applied to
	/// UserParameter, the state moves to MASTER_CHECK and the error callback is removed.
	/// </summary>
	void UpdateUserDataSync() {
		SE.NetClient.ServerControl.Instance.SetErrorCallBack((DataBase.DB_Result res)=>{
			UserParameter.Instance.IsForceSync = false;
			if(res == null)
			{
				Debug.Log(this.ToString()+" : rc-1");
				this.state = State.USER_DATA_SYNC;
				Application.Quit();

				return;
			}
			switch(res.rc)
			{
				case 1:
					break;
				case 2:
					break;
				case 3:
					break;
				case 4:
					break;
				case 5:
					break;
				case 6:
					break;
				case 7:
					break;
				case 8:
					break;
				case 9:
					break;
				case 10:
					break;
			}
			Debug.Log(this.ToString()+" : rc"+res.rc + " " + res.err);

			if(res.rc==6)
			{
				this.state = State.USER_DATA_SYNC;
				Application.Quit();
			}
			else
			{
				this.state = State.USER_DATA_SYNC;
				Application.Quit();
			}
		});
		SE.NetClient.ServerControl.Instance.GetUserInfo(new int[]{UserParameter.Instance.UserID},1104899u,string.Empty,(string text)=>{
			UserParameter.Instance.SetUserParameter(text);
			state = State.MASTER_CHECK;
			SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
		});
	}

	/// <summary>
	/// Holds the last parsed response from the create request; CreateUserID reads rc and uid from
	/// it.
	/// </summary>
	private DataBase.DB_Result m_dbUserIdRes;
	private int m_dbWaitCount;
	/// <summary>
	/// WwwEnd is set by whichever callback fires first, and the loop below waits for it. ErrorRc
	/// stays -1 when the error result is null, so error receives -1 in that case. The error
	/// callback is removed on both the failure and success paths.
	/// </summary>
	IEnumerator CreateUserID( UnityAction<int> next, UnityAction<int> error, string name ) {
		bool WwwEnd = false;
		bool WwwError = false;
		int ErrorRc = -1;
		SE.NetClient.ServerControl.Instance.SetErrorCallBack((DataBase.DB_Result res)=>{
			if(res == null) {
				WwwError = true;
				WwwEnd = true;
				Debug.Log(this.ToString()+" : rc-1"); return;
			}
			switch(res.rc) {
				case 1: break;
				case 2: break;
				case 3: break;
				case 4: break;
				case 5: break;
				case 6: break;
				case 7: break;
				case 8: break;
				case 9: break;
				case 10:break;
			}
			Debug.Log(this.ToString()+" : rc"+res.rc + " " + res.err);
			ErrorRc = res.rc;
			WwwError = true;
			WwwEnd = true;
		});
		string ReciveText = string.Empty;
		SE.NetClient.ServerControl.Instance.CreateUserID(name, string.Empty,(string text) => {
			WwwEnd = true;
			ReciveText = text;
		} );
		// Polls once per frame until the response or error callback fires; it has no timeout.
		do {
			yield return null;
		} while(false == WwwEnd);

		if(WwwError) {
			error( ErrorRc );
			SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
			yield break;
		}
		m_dbUserIdRes = SE.Utility.Json.Deserialize<DataBase.DB_Result>(ReciveText);
		m_dbWaitCount--;
		// rc 0 stores the new uid in a fresh SaveDataUser and calls next(0); any other rc is
		// passed to error.
		if(m_dbUserIdRes.rc == 0) {
			SaveDataUser su = new SaveDataUser();
			su.userId = m_dbUserIdRes.uid;
			UserParameter.Instance.UserData = su;
			Debug.Log("UserID:" + m_dbUserIdRes.uid);
			next( 0 );
		} else {
			error( m_dbUserIdRes.rc );
		}
		SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
	}

	/// <summary>
	/// Logs the code and returns the title to MAIN_LOOP so the player can start again.
	/// </summary>
	private void NameError(int id) {
		Debug.Log("CreateID Error:" + id);
		push_obj.SetActive(true);
		state = State.MAIN_LOOP;
		mask_obj.SetActive(false);
	}

	private DataBase.TakeOverExe_Res m_dbTakeOverRes;
	/// <summary>
	/// Sends a TakeOverExe request and waits only for its success callback; the error callback
	/// sends the state to MASTER_CHECK and removes itself.
	/// </summary>
	IEnumerator ReloadUserData( UnityAction<int> next, UnityAction<int> error ) {
		SE.NetClient.ServerControl.Instance.SetErrorCallBack((DataBase.DB_Result res)=>{
			if(res == null)
			{
				Debug.Log(this.ToString()+" : rc-1");
				state = State.MASTER_CHECK;
				SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
				return;
			}
			switch(res.rc)
			{
				case 1:break;
				case 2:break;
				case 3:break;
				case 4:break;
				case 5:break;
				case 6:break;
				case 7:break;
				case 8:break;
				case 9:break;
				case 10:break;
			}
			Debug.Log(this.ToString()+" : rc"+res.rc + " " + res.err);

			if(res.rc==6)
			{
				state = State.MASTER_CHECK;
			}
			else
			{
				state = State.MASTER_CHECK;
			}
			SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);
		});
		bool WwwEnd = false;
		string ReciveText = string.Empty;
		string madr = "aaaaa";
		string pwd = "bbbbb" ;
		SE.NetClient.ServerControl.Instance.TakeOverExe(madr, pwd, "20001/01/01 00:00:00", string.Empty,(string text) => {
			WwwEnd = true;
			ReciveText = text;
		} );
		do {
			yield return null;
		} while(false == WwwEnd);

		m_dbTakeOverRes = SE.Utility.Json.Deserialize<DataBase.TakeOverExe_Res>(ReciveText);
		Debug.Log("ReloadData:" + m_dbTakeOverRes);
		SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);

	}

	//兵站建築の任務受注状態をサーバーと同期させる
	private void recovery_connect_build_tower_start() {
		SE.NetClient.ServerControl.Instance.SetErrorCallBack((DataBase.DB_Result res)=>{
			if(res == null) {
				Debug.Log(this.ToString()+" : rc-1");
				mask_obj.SetActive(false);
				state = State.MAIN_LOOP;
				return;
			}
			switch(res.rc) {
				case 1: break;
				case 2: break;
				case 3: break;
				case 4: break;
				case 5: break;
				case 6: break;
				case 7: break;
				case 8: break;
				case 9: break;
				case 10:break;
			}
			Debug.Log(this.ToString()+" : rc"+res.rc + " " + res.err);

			if(res.rc == 6) {
				mask_obj.SetActive(false);
				state = State.MAIN_LOOP;
			}
			else{
				mask_obj.SetActive(false);
				state = State.MAIN_LOOP;
			}
		});
		is_recovery_connect = true;
		Dictionary<string,string> dicParams = new Dictionary<string, string>();
		dicParams.Clear();
		dicParams.Add("it_tp1","1");//固定
		dicParams.Add("it_id1","2");//固定
		dicParams.Add("it_nm1","1");//固定
		dicParams.Add("it_lv1","0");//固定
		dicParams.Add("it_ex1","0");//固定

		SE.NetClient.ServerControl.Instance.GetItem( 0, 0, 1, dicParams, null,(string jsonStr)=>{
			Debug.Log("jsonStrGetItem" + jsonStr);
			DataBase.BuyOrGetItem_Res res = SE.Utility.Json.Deserialize<DataBase.BuyOrGetItem_Res>(jsonStr);
			//アイテム取得
			if((res.item_list != null)&&(0 != res.item_list.GetLength(0))){
				UserParameter.Instance.SetItem(res.item_list);
			}
			SuspendParam sus = UserParameter.Instance.GetSuspendParameter();
			sus.build_tower_connect_status = 0;
			UserParameter.Instance.SetSuspendParameter(sus);
			is_recovery_connect = false;
			SE.NetClient.ServerControl.Instance.SetErrorCallBack(null);

		});
	}
	
}
