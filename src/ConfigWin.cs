/*
 * Runs an options window as a per-frame state machine. Update plays a grow animation and then
 * waits in CONFIG while the button handlers change music, sound-effect, scroll-button and voice
 * settings. It then plays a shrink before moving to the sub-window named in nextState, or ends the
 * window. Each sub-window is created under rootObj, polled until it reports inactive, destroyed,
 * and followed by CONFIG_IN so the options window grows back. On close, changed settings are sent
 * through SetOption and the shrink waits for the reply. An error held in err_result halts Update
 * until ClearConnect is called.
 */
using UnityEngine;
using System.Collections.Generic;
using SE.Utility;
using DataBase;
using SE.NetClient;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Initialize and the toggle handlers read configObj through the CONFIGOBJ_ indices, so each entry
/// they use must be assigned in the prefab.
/// </summary>
public class ConfigWin : MonoBehaviour 
{
	//---------------------------------------------
	//定数・列挙型の定義
	//---------------------------------------------
	//オプションウィンドウ状態
	public enum State
	{
		/// <summary>
		/// NONE is the default value of state, so before Initialize runs no case in Update matches.
		/// </summary>
		NONE = 0,
		CONFIG_IN,
		CONFIG_IN_WAIT,			//ウィンドウが上に上がるところまで待つ
		CONFIG,					//オプションウィンドウ表示
		CONFIG_OUT,				//一旦縮小してから消える
		CONFIG_OUT_BEFORE_WAIT,	//職員データ保存完了する時に待ってから下に消える
		/// <summary>
		/// CONFIG_OUT2 starts the shrink. CONFIG_OUT reaches it directly when nothing changed, and
		/// the save reply reaches it after a successful save.
		/// </summary>
		CONFIG_OUT2,
		CONFIG_OUT_WAIT,		//ウィンドウが消えるところまで待つ
		USR_INFO_IN,			//ユーザ情報画面へ遷移中
		USR_INFO_IN_WAIT,
		USR_ID_IN,				//IDコード引継ぎ画面へ遷移中
		USR_ID_IN_WAIT,
		USR_ID_IN_WAIT2,		//IDコード引継ぎ画面へ遷移終わり待ち
		PRIVACY_IN,				//プライバシーポリシー画面へ遷移中
		PRIVACY_IN_WAIT,
		PRIVACY,				//プライバシーポリシー画面
		POLICY,					//1.32 利用規約
		POLICY_IN,
		POLICY_IN_WAIT,
		INQUIRY,				//1.32 お問い合わせ
		INQUIRY_IN,
		INQUIRY_IN_WAIT,
		/// <summary>
		/// DOWNLOAD opens the download window, and DOWNLOAD_WAIT waits for it to close.
		/// </summary>
		DOWNLOAD,
		DOWNLOAD_WAIT,
		/// <summary>
		/// IsActiveAndEnabled reports false only in this state.
		/// </summary>
		SCENE_END,				//処理終わり
	}

	//ボタンIndex
	public const int CONFIG_MOVE_TIME = 10;
	/// <summary>
	/// These are indices into configObj. Slots 9 and 10 have no constant here, and CONFIGOBJ_MAX
	/// sizes the array at 14 entries.
	/// </summary>
	public const int CONFIGOBJ_MINE = 0;
	public const int CONFIGOBJ_USR_INFO_BUTTON = 1;
	public const int CONFIGOBJ_USR_ID_BUTTON = 2;
	public const int CONFIGOBJ_PRIVACY_BUTTON = 3;
	public const int CONFIGOBJ_POLICY_BUTTON = 4;
	public const int CONFIGOBJ_BACK_BUTTON = 5;
	public const int CONFIGOBJ_SWITCH_SOUND = 6;
	public const int CONFIGOBJ_SWITCH_SE = 7;
	public const int CONFIGOBJ_SWITCH_PUSH = 8;
	public const int CONFIGOBJ_SWITCH_VOICE = 11;
	public const int CONFIGOBJ_DOWNLOAD_VOICE = 12;
	public const int CONFIGOBJ_DOWNLOAD_VOICE2 = 13;
	public const int CONFIGOBJ_MAX = 14;

	//-----------------------------
	//state
	//-----------------------------
	State			state;		//オブジェクトの基本状態
	/// <summary>
	/// The destination taken when the close animation ends. Each navigation handler sets it
	/// together with CONFIG_OUT.
	/// </summary>
	State			nextState;	//オブジェクトの基本状態

	//---------------------------------------------
	//private変数
	//---------------------------------------------
	//オプションウィンドウが子供するのは、ここオブジェクトだけ
	private Transform	rootObj;			//Config親オブジェクトのtransform情報
	/// <summary>
	/// Shown when the grow animation starts and hidden only when the close leads to SCENE_END, so
	/// it stays up while sub-windows are open.
	/// </summary>
	public  GameObject	configMask;			//オプションウィンドウが親とするマスク用オブジェクト
	public	GameObject[] configObj = new GameObject[CONFIGOBJ_MAX];	//オプションウィンドウのオブジェクトたち

	/// <summary>
	/// Replaced wholesale by the array passed to Initialize; the five-slot array created here is
	/// not kept.
	/// </summary>
	private GameObject[] configGameObject = new GameObject[5];		//親Canvasの下の必要なコンポネント

	//オプションウィンドウが実行するオブジェクトたち
	UsrInfoWin		usrInfoObject;			//ユーザ情報オブジェクト
	UsrIdWin		usrIdObject;			//IDコード引継ぎオブジェクト
	UsrIdEndWin		usrIdEndObject;			//IDコード引継ぎオブジェクト
	PrivacyWin		privacyObject;			//プライバシーポリシーオブジェクト
	Policy2Win		policyObject;			//1.32 利用規約オブジェクト
	MailWin			mailWinObject;			//1.32 お問い合わせオブジェクト
	
	DB_Result		setOption_res;			//オプションデータ結果状態

	//オブジェクトの基本動作
	MovePosition	unitMoveObject = new MovePosition();	//オブジェクトの移動、ズーム(Position, Quaternion, Scaleの変更が可能)

	// ON-OFFボタンの位置情報
	private	Vector2[]	OnOffPos = {
		new Vector2(44, 0),		//off：サウンドのボタン、オンオフの位置位置情報
		new Vector2(112, 0),	//on：サウンドのボタン、オンオフの位置位置情報
		new Vector2(148, 0),	//off：スクロールのボタン、オンオフの位置情報
		new Vector2(6, 0),		//ON：スクロールのボタン、オンオフの位置情報
		new Vector2(77, 0),		//OFF：スクロールのボタン、オンオフの位置情報
		new Vector2(15, 0),		//OFF：ボイスのボタン、オンオフの位置情報
		new Vector2(83, 0)		//ON：ボイスのボタン、オンオフの位置情報
	};	

	//Option情報を保存
	private UsrOption	backupOption = new UsrOption();
	//1.30 scroll button数値記録
	private GameObject[]	scrollButtonObj = new GameObject[2];
	/// <summary>
	/// Follows the same create, poll, destroy pattern as the other sub-window references.
	/// </summary>
	private Download downloadObj;

	//1.32
	private	bool is_connect = false;				//リクエスト中か

	void Start()
	{
	}

	void Update()
	{
		// While an error is stored, the whole state machine stops, animations included, until
		// ClearConnect clears it.
		if( err_result != null )
		{
			return;
		}

		// Also stops while the ID-transfer window has a request in progress, or when it has just
		// reported an error, which gets copied into err_result.
		if ( ErrorCheckInheritance() )
		{
			return;
		}

		switch(state)
		{
		case State.CONFIG_IN:
			// Starts the grow from zero to full scale over CONFIG_MOVE_TIME; each later pass of
			// CONFIG_IN_WAIT advances it through CalcMoveValueGameObjectScale.
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero( MovePosition.MoveState.MoveLinier, configObj[CONFIGOBJ_MINE], new Vector2(0,0), new Vector2(1,1), CONFIG_MOVE_TIME );

			configMask.SetActive( true );

			//ウィンドウが出るまで
			state = State.CONFIG_IN_WAIT;
			break;
		case State.CONFIG_IN_WAIT:
			// Completion is checked before advancing, so the frame that finds the move ended
			// switches to CONFIG without another step.
			if( unitMoveObject.IsMoveEnd() )
			{
				state = State.CONFIG;
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.CONFIG_OUT:
			{
				// Only bgm, se and scroll_button are compared with the copies taken in Initialize or
				// refreshed after the last successful save.
				// If any differ, the close animation waits for the server save to answer.
				UsrOption	nowoption = UserParameter.Instance.GetOption();
				if(
					backupOption.bgm_volume != nowoption.bgm_volume
					|| backupOption.se_volume != nowoption.se_volume
					|| backupOption.scroll_button != nowoption.scroll_button
				)
				{
					// データ変更の保存待ち
					state = State.CONFIG_OUT_BEFORE_WAIT;
					//保存処理
					SetOption();
				}
				else
				{
					state = State.CONFIG_OUT2;
				}
			}
			break;
		// Nothing happens here: SetOption's callbacks move state to CONFIG_OUT2 on success or back
		// to CONFIG on error.
		case State.CONFIG_OUT_BEFORE_WAIT:
			break;
		case State.CONFIG_OUT2:
			// The shrink reverses the grow, from (1,1) to (0,0) over the same time.
			unitMoveObject.SetMoveValueForGameObjectScale( MovePosition.MoveState.MoveLinier, configObj[CONFIGOBJ_MINE], new Vector2(1,1), new Vector2(0,0), CONFIG_MOVE_TIME );

			//ウィンドウが出るまで
			state = State.CONFIG_OUT_WAIT;
			break;
		case State.CONFIG_OUT_WAIT:
			if( unitMoveObject.IsMoveEnd() )
			{
				// nextState is consumed here. After SCENE_END the window stays at zero scale and
				// IsActiveAndEnabled returns false from then on.
				state = nextState;
				if ( state == State.SCENE_END )
				{
					configMask.SetActive( false );
				}
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.USR_INFO_IN:
			// Each sub-window factory receives rootObj, the same parent this window was attached
			// to, so the sub-window sits beside this window rather than under it.
			usrInfoObject = UsrInfoWin.makeUserInfoWin( rootObj );
			//ウィンドウが出るまで
			state = State.USR_INFO_IN_WAIT;
			break;
		case State.USR_INFO_IN_WAIT:
			// Polled every frame; once the sub-window reports inactive it is destroyed and
			// CONFIG_IN replays the grow animation.
			if( usrInfoObject.IsActiveAndEnabled() == false )
			{
				GameObject.Destroy( usrInfoObject.gameObject );
				//ウィンドウが出る前の状試練ウィンドウが出るまで
				state = State.CONFIG_IN;
			}
			break;
		case State.USR_ID_IN:
			usrIdObject = UsrIdWin.makeUserIdWin( rootObj, 0 );
			//ウィンドウが出るまで
			state = State.USR_ID_IN_WAIT;
			break;
		case State.USR_ID_IN_WAIT:
			if( usrIdObject.IsActiveAndEnabled() == false )
			{
				// A negative IsExec result returns straight to the options window. Any other value
				// shows the completion window first.
				if( usrIdObject.IsExec() < 0 )
				{
					GameObject.Destroy( usrIdObject.gameObject );
					//ウィンドウが出る前の状試練ウィンドウが出るまで
					state = State.CONFIG_IN;
				}
				else
				{
					GameObject.Destroy( usrIdObject.gameObject );
					usrIdEndObject = UsrIdEndWin.makeUserIdEndWin( rootObj );
					state = State.USR_ID_IN_WAIT2;
				}
			}
			break;
		case State.USR_ID_IN_WAIT2:
			if( usrIdEndObject.IsActiveAndEnabled() == false )
			{
				GameObject.Destroy( usrIdEndObject.gameObject );
				state = State.CONFIG_IN;
			}
			break;
		case State.PRIVACY_IN:
			privacyObject = PrivacyWin.makePrivacyWin( rootObj );
			//ウィンドウが出るまで
			state = State.PRIVACY_IN_WAIT;
			break;
		case State.PRIVACY_IN_WAIT:
			if( privacyObject.IsActiveAndEnabled() == false )
			{
				GameObject.Destroy( privacyObject.gameObject );
				//ウィンドウが出る前の状試練ウィンドウが出るまで
				state = State.CONFIG_IN;
			}
			break;
		case State.POLICY_IN:
			policyObject = Policy2Win.makePolicyWin( rootObj );
			//ウィンドウが出るまで
			state = State.POLICY_IN_WAIT;
			break;
		case State.POLICY_IN_WAIT:
			if( policyObject.IsActiveAndEnabled() == false )
			{
				GameObject.Destroy( policyObject.gameObject );
				//ウィンドウが出る前の状試練ウィンドウが出るまで
				state = State.CONFIG_IN;
			}
			break;
		case State.INQUIRY_IN:			//1.32お問い合わせ
			mailWinObject = MailWin.MakeMailWindow( rootObj );
			// The inquiry window is the only sub-window given an explicit Initialize call after
			// creation.
			mailWinObject.Initialize();
			state = State.INQUIRY_IN_WAIT;
			break;
		case State.INQUIRY_IN_WAIT:
			if( mailWinObject.IsActiveAndEnabled() == false )
			{
				GameObject.Destroy( mailWinObject.gameObject );
				//ウィンドウが出る前の状試練ウィンドウが出るまで
				state = State.CONFIG_IN;
			}
			break;
		case State.DOWNLOAD:
			downloadObj = Download.makeDownloadWin(rootObj);
			state = State.DOWNLOAD_WAIT;
			break;
		case State.DOWNLOAD_WAIT:
			if( downloadObj.IsActiveAndEnabled() == false )
			{
				GameObject.Destroy( downloadObj.gameObject );
				// Re-checks the data after the download window closes. If all data is present the
				// voice-download button is disabled; if anything is still missing it stays
				// clickable.
				if( SE.NetClient.loadData.Instance.checkAllData())
				{
					configObj[CONFIGOBJ_DOWNLOAD_VOICE].GetComponent<Button>().interactable = false;
				}
				else
				{
					configObj[CONFIGOBJ_DOWNLOAD_VOICE].GetComponent<Button>().interactable = true;
				}
				state = State.CONFIG_IN;
			}
			break;
		}
	}
	
	public bool IsConnect()
	{
		// True while this window's own save is pending, or while the ID-transfer window reports a
		// request in progress.
		if ( is_connect == true || ( usrIdObject != null && usrIdObject.IsConnect() == true ) )
		{
			return true;
		}
		return false;
	}


	/// <summary>
	/// Returns null, a server reply with its rc, an rc -1 made when the error callback received
	/// null, or an error copied from the ID-transfer window.
	/// </summary>
	public DataBase.DB_Result GetErrResult()
	{
		return err_result;
	}

	public void ClearConnect()
	{
		// Clearing err_result is what lets Update resume; the owner must call this after handling
		// an error.
		is_connect = false;
		err_result = null;
	}



	//新規作成
	public static ConfigWin makeConfigWin( Transform t_parent, GameObject config_mask, GameObject[] ConfigGameObject, bool downloadEnable=true)
	{
		//Prefab/ConfigWinの下のConfigWinゲームオブジェクトを生成
		GameObject	prefab_gobj = Resources.Load( "Prefab/ConfigWin" ) as GameObject;
		// Initialize is called on the result of GetComponent, so the prefab at Resources path
		// Prefab/ConfigWin must carry a ConfigWin component.
		GameObject	win_gobj = ((GameObject)Object.Instantiate(prefab_gobj));
		ConfigWin	configWin =  win_gobj.GetComponent<ConfigWin>();

		//オプション画面を親であるrootCanvasの下にくっつける
		win_gobj.transform.SetParent( t_parent, false );
		// SetParent with worldPositionStays false keeps the prefab's local layout. Initialize also
		// stores t_parent as rootObj for the sub-windows.
		configWin.Initialize( t_parent, config_mask, ConfigGameObject, downloadEnable );

		return configWin;
	}

    // 初期化
	public void Initialize( Transform t_parent, GameObject config_mask, GameObject[] ConfigGameObject, bool downloadEnable )
	{
		// Reads the options once. Each switch knob gets its x from OnOffPos and keeps its y; for
		// example, bgm_volume 0 puts the sound knob at x 44 and any other value puts it at x 112.
		UsrOption	option = UserParameter.Instance.GetOption();

		configGameObject = ConfigGameObject;
		rootObj = t_parent;
        configMask = config_mask;

		RectTransform rt;
		Vector2	newPos;

		// ON-OFFの位置初期化 ここから
		rt = configObj[CONFIGOBJ_SWITCH_SOUND].GetComponent<RectTransform>();
		newPos = rt.anchoredPosition;
		if ( option.bgm_volume == 0 )
		{
			newPos.x = OnOffPos[0].x;
		}
		else
		{
			newPos.x = OnOffPos[1].x;
		}
		rt.anchoredPosition = new Vector2(newPos.x, newPos.y);

		rt = configObj[CONFIGOBJ_SWITCH_SE].GetComponent<RectTransform>();
		newPos = rt.anchoredPosition;
		if ( option.se_volume == 0 )
		{
			newPos.x = OnOffPos[0].x;
		}
		else
		{
			newPos.x = OnOffPos[1].x;
		}
		rt.anchoredPosition = new Vector2(newPos.x, newPos.y);

		//1.30 被連打ボタン移動位置(スクロールメニュ移動ボタン
		rt = configObj[CONFIGOBJ_SWITCH_PUSH].GetComponent<RectTransform>();
		newPos = rt.anchoredPosition;
		// scroll_button has three positions: 0 gives x 148, 1 gives x 6, and any other value gives
		// x 77, matching the cycle in OnPushOnButtonClick.
		if ( option.scroll_button == 0 )
		{
			newPos.x = OnOffPos[2].x;
		}
		else if(option.scroll_button == 1)
		{
			newPos.x = OnOffPos[3].x;
		}else
		{
			newPos.x = OnOffPos[4].x;
		}
		rt.anchoredPosition = new Vector2(newPos.x, newPos.y);

		rt = configObj[CONFIGOBJ_SWITCH_VOICE].GetComponent<RectTransform>();
		newPos = rt.anchoredPosition;
		if ( option.voice_volume == 0 )
		{
			newPos.x = OnOffPos[5].x;
		}
		else
		{
			newPos.x = OnOffPos[6].x;
		}
		rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		// Moves the voice switch to the end of its sibling list, so it is drawn after its
		// siblings.
		rt.transform.SetAsLastSibling();

		// ON-OFFの位置初期化 ここまで
		
		//Option情報を保存
		backupOption.bgm_volume = option.bgm_volume;
		// voice_volume and push_disable are not recorded, so changing only those closes the window
		// without a server save.
		backupOption.se_volume  = option.se_volume;
		//1.30 被連打ボタンのデータ保存
		backupOption.scroll_button  = option.scroll_button;

		//1.30 scroll button初期化
		scrollButtonObj[0] = null;
		// Cleared so that OnPushOnButtonClick skips the menu refresh until setScrollButton
		// registers the menus.
		scrollButtonObj[1] = null;

		// ダウンロード済みなら強制的に促さない
		if(loadData.Instance.checkAllData())
		{
			// Three cases. With all data present, the first button is shown but disabled. With
			// data missing and downloadEnable set, it is shown and clickable. With data missing
			// and downloading not allowed, the second button is shown instead.
			configObj[CONFIGOBJ_DOWNLOAD_VOICE].SetActive(true);
			configObj[CONFIGOBJ_DOWNLOAD_VOICE2].SetActive(false);
			configObj[CONFIGOBJ_DOWNLOAD_VOICE].GetComponent<Button>().interactable = false;
		}
		else
		{
			if(downloadEnable)
			{
				configObj[CONFIGOBJ_DOWNLOAD_VOICE].SetActive(true);
				configObj[CONFIGOBJ_DOWNLOAD_VOICE2].SetActive(false);
				configObj[CONFIGOBJ_DOWNLOAD_VOICE].GetComponent<Button>().interactable = true;
			}
			else
			{
				configObj[CONFIGOBJ_DOWNLOAD_VOICE].SetActive(false);
				configObj[CONFIGOBJ_DOWNLOAD_VOICE2].SetActive(true);
				configObj[CONFIGOBJ_DOWNLOAD_VOICE].GetComponent<Button>().interactable = false;
			}
		}

		// Setting CONFIG_IN last means Update starts the grow animation on its next frame.
		state = State.CONFIG_IN;	// 初期アニメーション開始
	}
	//1.30 scroll button数値記録
	//スクロールメニュオブジェクトを記録
	public void setScrollButton(GameObject[] scroll_button_obj)
	{
		// Copies references into the two-slot array. A longer source makes CopyTo throw, and a
		// shorter one leaves the later slots unchanged. OnPushOnButtonClick uses slot 1 whenever
		// slot 0 is set.
		scroll_button_obj.CopyTo(scrollButtonObj,0);
	}

	//---------------------------------------------
	// そのほか
	//---------------------------------------------
	public bool IsActiveAndEnabled()
	{
		// Only SCENE_END counts as finished; NONE, before Initialize, still reports true.
		if( state == State.SCENE_END )
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Every navigation handler plays the cancel sound, starts the close sequence and stores the
	/// destination. The destination runs only after any pending save and the shrink have finished.
	/// </summary>
	public void OnUsrInfoButtonClick()
	{
		SoundManager.Instance.playSE( (int)SoundManager.SE_ID.CANCEL );
		state = State.CONFIG_OUT;
		nextState = State.USR_INFO_IN;
	}

	public void OnUsrIdButtonClick()
	{
		SoundManager.Instance.playSE( (int)SoundManager.SE_ID.CANCEL );
		state = State.CONFIG_OUT;
		nextState = State.USR_ID_IN;
	}

	public void OnPrivacyButtonClick()
	{
		SoundManager.Instance.playSE( (int)SoundManager.SE_ID.CANCEL );
		state = State.CONFIG_OUT;
		nextState = State.PRIVACY_IN;
	}

	public void OnPolicyButtonClick()
	{
		SoundManager.Instance.playSE( (int)SoundManager.SE_ID.CANCEL );
		state = State.CONFIG_OUT;
		nextState = State.POLICY_IN;
	}

	public void OnBackButtonClick()
	{
		SoundManager.Instance.playSE( (int)SoundManager.SE_ID.CANCEL );
		state = State.CONFIG_OUT;
		nextState = State.SCENE_END;
	}
	//1.32 お問い合わせ
	public void OnInquiryButtonClick()
	{
		SoundManager.Instance.playSE( (int)SoundManager.SE_ID.CANCEL );
		state = State.CONFIG_OUT;
		nextState = State.INQUIRY_IN;
	}

	public void OnVoiceInstallButtonClick()
	{
		SoundManager.Instance.playSE( (int)SoundManager.SE_ID.CANCEL );
		state = State.CONFIG_OUT;
		nextState = State.DOWNLOAD;
	}

	/// <summary>
	/// Works as a toggle: a non-zero bgm_volume becomes 0 and zero becomes 100. bgmGlobalVolume is
	/// set to volume/100 (100 gives 1.0f), and the knob moves to OnOffPos[0] or [1].
	/// </summary>
	public void OnSoundOnButtonClick()
	{
		UsrOption	option = UserParameter.Instance.GetOption();
		if ( option.bgm_volume != 0 )
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.bgm_volume = 0;
			UserParameter.Instance.SetOption( option );
			SoundManager.Instance.bgmGlobalVolume = ((float)option.bgm_volume/100.0f);

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_SOUND].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[0].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
		else
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.bgm_volume = 100;
			UserParameter.Instance.SetOption( option );
			SoundManager.Instance.bgmGlobalVolume = ((float)option.bgm_volume/100.0f);

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_SOUND].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[1].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
	}

	/// <summary>
	/// One-way: it only turns music on, from 0 to 100. When music is already on it does nothing and
	/// plays no sound.
	/// </summary>
	public void OnSoundOffButtonClick()
	{
		UsrOption	option = UserParameter.Instance.GetOption();
		if ( option.bgm_volume == 0 )
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.bgm_volume = 100;
			UserParameter.Instance.SetOption( option );
			SoundManager.Instance.bgmGlobalVolume = ((float)option.bgm_volume/100.0f);

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_SOUND].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[1].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
	}

	/// <summary>
	/// The same toggle as the music switch, applied to se_volume and seGlobalVolume.
	/// </summary>
	public void OnSeOnButtonClick()
	{
		UsrOption	option = UserParameter.Instance.GetOption();
		if ( option.se_volume != 0 )
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.se_volume = 0;
			UserParameter.Instance.SetOption( option );
			SoundManager.Instance.seGlobalVolume = ((float)option.se_volume/100.0f);

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_SE].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[0].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
		else
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.se_volume = 100;
			UserParameter.Instance.SetOption( option );
			SoundManager.Instance.seGlobalVolume = ((float)option.se_volume/100.0f);

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_SE].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[1].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
	}

	/// <summary>
	/// One-way counterpart for sound effects: it only turns them on from 0.
	/// </summary>
	public void OnSeOffButtonClick()
	{
		UsrOption	option = UserParameter.Instance.GetOption();
		if ( option.se_volume == 0 )
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.se_volume = 100;
			UserParameter.Instance.SetOption( option );
			SoundManager.Instance.seGlobalVolume = ((float)option.se_volume/100.0f);

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_SE].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[1].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
	}

	//b48 被連打類ボタンのオンオフ関数
	public void OnPushOnButtonClick()
	{
		// Cycles scroll_button 0 → 1 → 2 → 0; any value other than 0 or 1 also goes to 0. For
		// example, 1 becomes 2 and the knob moves to x 77.
		UsrOption	option = UserParameter.Instance.GetOption();
		//1.30 被連打類ボタンのオンオフ関数
		if ( option.scroll_button == 0 )
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.scroll_button = 1;
			UserParameter.Instance.SetOption( option );

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_PUSH].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[3].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
		else if(option.scroll_button == 1)
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.scroll_button = 2;
			UserParameter.Instance.SetOption( option );

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_PUSH].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[4].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
		else
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );
			option.scroll_button = 0;
			UserParameter.Instance.SetOption( option );
			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_PUSH].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[2].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
		//1.30 スクロールメニュの表示を更新
		if (scrollButtonObj[0] != null)
		{
			// Both registered scroll menus are redrawn with the new value. This is skipped until
			// setScrollButton has run.
			scrollButtonObj[0].GetComponent<scrollMenu>().scrollMenuRedisp(option.scroll_button);
			scrollButtonObj[1].GetComponent<scrollMenu>().scrollMenuRedisp(option.scroll_button);
		}
	}

	/// <summary>
	/// Only sets push_disable from 0 to 1, never back. It moves the CONFIGOBJ_SWITCH_PUSH knob, the
	/// same object the scroll-button cycle positions, to OnOffPos[1].
	/// </summary>
	public void OnPushOffButtonClick()
	{
		UsrOption	option = UserParameter.Instance.GetOption();
		if ( option.push_disable == 0 )
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.push_disable = 1;
			UserParameter.Instance.SetOption( option );

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_PUSH].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[1].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
	}
	/// <summary>
	/// The voice toggle uses its own knob positions, OnOffPos[5] (off, x 15) and OnOffPos[6] (on, x
	/// 83). voiceGlobalVolume follows as volume/100.
	/// </summary>
	public void OnVoiceOnButtonClick()
	{
		UsrOption	option = UserParameter.Instance.GetOption();
		if ( option.voice_volume != 0 )
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.voice_volume = 0;
			UserParameter.Instance.SetOption( option );
			SoundManager.Instance.voiceGlobalVolume = ((float)option.voice_volume/100.0f);

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_VOICE].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[5].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
		else
		{
			SoundManager.Instance.playSE( (int)SoundManager.SE_ID.BGM_ON_OFF );

			option.voice_volume = 100;
			UserParameter.Instance.SetOption( option );
			SoundManager.Instance.voiceGlobalVolume = ((float)option.voice_volume/100.0f);

			RectTransform	rt = configObj[CONFIGOBJ_SWITCH_VOICE].GetComponent<RectTransform>();
			Vector2	newPos;
			newPos.x = OnOffPos[6].x;
			newPos.y = rt.anchoredPosition.y;
			rt.anchoredPosition = new Vector2(newPos.x, newPos.y);
		}
	}



	//---------------------------------------------
	//Win共通関数
	//---------------------------------------------
	//1.32 add
	private DataBase.DB_Result err_result;						// エラー時の内容

	//データ送信関数
	private void SetOption()
	{
		//1.32　add リクエスト中
		is_connect = true;
		// Marks a request in progress and clears the previous error before installing the one-shot
		// error callback. Both callbacks later remove that callback and clear is_connect.
		err_result = null;
		// エラーコールバック
		ServerControl.Instance.SetErrorCallBack(
			delegate(DataBase.DB_Result res) {
				// A null reply is turned into an rc -1 error so that Update still halts.
				if( res == null )
				{
					Debug.Log(  this.ToString() + " : rc-1" );

					state = State.CONFIG;
					err_result = new DataBase.DB_Result();
					err_result.rc = -1;
				}
				else
				{
					switch (res.rc)//1.32 switch
					{
						case 1://過剰に高速な通信が行われています
							break;
						case 2://リクエスト規定の不正なリクエスト。
							break;
						case 3://リクエスト規定の空リクエスト。
							break;
						case 4://フォーマットの不正なリクエスト。
							break;
						case 5://該当するリクエストタイプが無い。
							break;
						case 6://データベースエラー。
							break;
						case 7://入力したIDが長すぎます
							break;
						case 8://入力したIDが短すぎます
							break;
						case 9:// 不正な値が送られた
							break;
						case 10:// 1.32 頻繁にリクエストが行われています
							break;
					}
					Debug.Log(  this.ToString() + " : rc" + res.rc + " " + res.err );

					if ( res.rc != 6 )
					{
						// Both branches return to CONFIG, so a failed save leaves the window open
						// at full scale. backupOption keeps its old values, so the next close
						// tries the save again.
						state = State.CONFIG;
					}
					else
					{
						state = State.CONFIG;
					}

					err_result = res;
				}
				
				ServerControl.Instance.SetErrorCallBack((errorCallBack)null);

				is_connect = false;
			}
		);

		// The options are read after the error callback is set. The success lambda captures this
		// object, and backupOption is refreshed from it only on success.
		UsrOption	option = UserParameter.Instance.GetOption();
		//データ送信関数
		//1.30 被連打データ保存
		ServerControl.Instance.SetOption( option.bgm_volume , option.se_volume , -1 ,option.scroll_button , -1, -1, -1, -1, null, jsonStr =>{

			Debug.Log("jsonStrSetPlayerAndEntry" + jsonStr);
			setOption_res = SE.Utility.Json.Deserialize<DataBase.DB_Result>(jsonStr);
			// Success resumes the close at CONFIG_OUT2 so the shrink plays.
			state = State.CONFIG_OUT2;
			backupOption.bgm_volume = option.bgm_volume;
			backupOption.se_volume  = option.se_volume;
			backupOption.scroll_button  = option.scroll_button;

			//1.32 add リクエスト終了
			ServerControl.Instance.SetErrorCallBack((errorCallBack)null);
			is_connect = false;
			err_result = null;
		});
	}

	//ErrorInheritance
	private bool ErrorCheckInheritance()
	{
		// Applies only while an ID-transfer window reference exists, and an error already held in
		// err_result is never overwritten.
		if ( usrIdObject != null )
		{
			if ( err_result == null )
			{
				DataBase.DB_Result	__err = usrIdObject.GetErrResult();
				if ( __err != null )
				{
					switch (__err.rc)
					{
						case 1://過剰に高速な通信が行われています
							break;
						case 2://リクエスト規定の不正なリクエスト。
							break;
						case 3://リクエスト規定の空リクエスト。
							break;
						case 4://フォーマットの不正なリクエスト。
							break;
						case 5://該当するリクエストタイプが無い。
							break;
						case 6://データベースエラー。
							break;
						case 7://入力したIDが長すぎます
							break;
						case 8://入力したIDが短すぎます
							break;
						case 9:// 不正な値が送られた
							break;

					}
					Debug.Log(  this.ToString() + " : rc" + __err.rc + " " + __err.err );

					// Copying the child's error makes Update stop at its first check on the
					// following frames until ClearConnect.
					err_result = __err;

					return true;
				}
			}

			// Returning true while the ID-transfer window is connecting pauses every state of this
			// window.
			if ( usrIdObject.IsConnect() == true )
			{
				return true;
			}
		}


		return false;
	}
}
