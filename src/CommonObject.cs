/*
 * Unity component that holds shared UI sprites and error-display text fields, and shows a
 * connection-error popup. Start turns off vSync, caps the frame rate and hides the popup.
 * OpenConnectErrorPopup fills the debug fields when debug mode is on. It then picks the popup
 * type, title and message from ErrorCodeInfo2 and opens the popup. Its callback stores the result,
 * closes the popup and runs the caller's callback.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using UnityEngine.UI;

public class CommonObject : MonoBehaviour {

	protected static CommonObject	instance		= null;

	public Sprite[] RareMarkSprite;
	public Sprite[] AttrMarkSprite;
	public Sprite[] temoMarkSprite;

	public Sprite	mainUnitCursor;

	[SerializeField]
	private int version;

	[SerializeField]
	private PopupManager		m_Popup = null;

	public Text m_UsrId;
	public Text m_Time;
	public Text m_Url;
	public Text m_ApiNo;
	public Text m_ReturnCode;
	public Text m_ErrMess;
	public Text m_ErrMess2;

	public Text m_Info;

	public static string popupResult;

	//=============================================================

	public static CommonObject Instance
	{
        get
        {
            if (instance == null)
            {
                // The scene search result is cached; if no CommonObject exists it stays null, so
                // every later access searches again.
                instance = (CommonObject)FindObjectOfType(typeof(CommonObject));
            }
            return instance;
        }
    }

	private void Start () {
		QualitySettings.vSyncCount = 0;  // VSyncをオフにする
		Application.targetFrameRate = 30; // 30FPSに設定
        // Kept hidden until OpenConnectErrorPopup opens it.
        Popup.gameObject.SetActive(false);

	}

	private void Update () {
	
	}

	public int Version
	{
		get { return this.version; }
	}

	public PopupManager Popup {
		get { return this.m_Popup; }
	}

	/// <summary>
	/// ポップアップ画面を開く
	/// </summary>
	public void OpenConnectErrorPopup( string url , int api_no , int rc , string mes1 , string mes2 , DateTime server_time , UnityAction callBack = null )
	{
		PopupManager.PopupType popupType;
		string popupTitle = string.Empty;

		if( Define.error_dialog_dir_is_debug == true ) 
		{
			// Shows "-1" when there is no user parameter instance or entry.
			if( UserParameter.Instance != null && UserParameter.Instance.GetEntry() != null )
				m_UsrId.text = UserParameter.Instance.GetEntry().user_id.ToString();
			else
				m_UsrId.text = "-1";
			
			m_Time.text  = server_time.ToString();
			m_Url.text      = url;
			m_ApiNo.text    = api_no.ToString();
			m_ReturnCode.text = "rc" + rc.ToString();
			m_ErrMess.text  = mes1;
			m_ErrMess2.text = mes2;
		}

		// For rc 6 the title and message are looked up with mes1 as the key, while the button type
		// is still looked up with "rc-6".
		if( rc != 6 )
		{
			// Button type 1 gives an OK-only popup; any other value gives the Network type.
			if( ErrorCodeInfo2.GetButtonType("rc-" + rc.ToString()) == 1 )
				popupType = PopupManager.PopupType.OKOnly;
			else 
				popupType = PopupManager.PopupType.Network;

			popupTitle = ErrorCodeInfo2.GetTitle("rc-" + rc.ToString());
			m_Info.text = ErrorCodeInfo2.GetMessage("rc-" + rc.ToString());
		}
		else
		{
			if( ErrorCodeInfo2.GetButtonType("rc-" + rc.ToString()) == 1 )
				popupType = PopupManager.PopupType.OKOnly;
			else
				popupType = PopupManager.PopupType.Network;
			
			popupTitle = ErrorCodeInfo2.GetTitle(mes1);
			m_Info.text = ErrorCodeInfo2.GetMessage(mes1);
		}

		// API number 1 always gets an OK-only popup, overriding the lookup.
		if(api_no == 1){
			popupType = PopupManager.PopupType.OKOnly;
		}

		this.Popup.Open( this , popupType , popupTitle , true , Define.error_dialog_dir_is_debug , (string result) => 
		{
			// Static, so it holds the result of whichever popup closed last.
			popupResult = result;
			this.Popup.Close();
			if( callBack != null )
				callBack();
		});
	}
}
