/*
 * Shows a support-contact window whose category buttons each open a mailto link in the device's
 * mail handler. Initialize gathers the player entry, an inquiry ID built by userIdSerialize, the
 * OS string, the device model and a platform label once, and the button handlers read these values
 * to build the message. Each handler puts the platform label and a category word in the subject
 * and fills the body with labelled lines for name, ID, OS and model. Update runs a scale-in
 * animation that sizes the scroll content once it ends, an idle state, and a scale-out to
 * SCENE_END, which callers detect through IsActiveAndEnabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class MailWin : MonoBehaviour
{
	// 移動時間
	public const int MOVE_TIME = 10;

	// オブジェクト
	public const int OBJ_MINE = 0;         //  自分
	public const int BACK_BUTTON = 1;	   //  戻るボタン
	public const int SCROLL_VIEW = 3;      //  スクロールビュー
	public const int MAIL_WIN_OBJ_MAX = 4;    //  最大オブジェクト数

	private State state;

	// オブジェクト
	public GameObject[] mailWinObj;
	public GameObject content_obj;

	public Text[] privacyText;
	public GameObject finalPosObj;

	/// <summary>
	/// Destroyed when the window starts closing.
	/// </summary>
	private GameObject webViewObj;

	/// <summary>
	/// Inquiry ID built from the user entry in Initialize and written into every mail body.
	/// </summary>
	string userId = string.Empty;
	string opName;
	string deviceModel;

    private DataBase.UsrEntry usrEntry;

	/// <summary>
	/// Platform label placed at the front of each mail subject, set once in Initialize.
	/// </summary>
	private string mobileType;


	private SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();

	private string m_filePath;

	//状態
	public enum State
	{
		NONE = 0,

		MAIL_WIN_IN,
		MAIL_WIN_IN_WAIT,
		MAIL_WIN_IN_WAIT2,

		POLICY,

		MAIL_WIN_OUT,
		MAIL_WIN_OUT_WAIT,
		
		SCENE_END,
	};

	//自分のインスタンスを作りたい場合に呼び出して
	static public MailWin MakeMailWindow(Transform t_parent)
	{
		GameObject obj = Resources.Load("Prefab/MailWin") as GameObject;
		GameObject new_obj = Instantiate(obj) as GameObject;

		MailWin inst = new_obj.GetComponent<MailWin>();

		// ゲームオブジェクトを親につなげる
		new_obj.transform.SetParent(t_parent, false);

		// インスタンスの初期化
		inst.Initialize();
		return inst;
	}
	void Start()
	{    }

	void Update()
	{
		Vector2 temp = new Vector2();
		switch (state)
		{
		case State.MAIL_WIN_IN:
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(SE.Utility.MovePosition.MoveState.MoveLinier, mailWinObj[OBJ_MINE], new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
			state = State.MAIL_WIN_IN_WAIT;
			// The scroll view stays hidden while the window scales and is switched on once it
			// reaches full size.
			mailWinObj[SCROLL_VIEW].SetActive(false);
			break;

		case State.MAIL_WIN_IN_WAIT:
			if (unitMoveObject.IsMoveEnd() == true)
			{
				state = State.MAIL_WIN_IN_WAIT2;
				mailWinObj[SCROLL_VIEW].SetActive(true);

				// The content height becomes the negative of finalPosObj's anchored y, so a marker
				// at y = -1200 gives a height of 1200 and scrolling ends at that marker.
				temp = content_obj.GetComponent<RectTransform>().sizeDelta;
				temp.y = -finalPosObj.GetComponent<RectTransform>().anchoredPosition.y;
				content_obj.GetComponent<RectTransform>().sizeDelta = temp;

				// Resets the scroll position to the top.
				temp = content_obj.GetComponent<RectTransform>().anchoredPosition;
				temp.y = 0.0f;
				content_obj.GetComponent<RectTransform>().anchoredPosition = temp;
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;

		case State.MAIL_WIN_IN_WAIT2:
			// One extra frame passes before the idle state.
			state = State.POLICY;
			break;


		case State.MAIL_WIN_OUT:

			unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, mailWinObj[OBJ_MINE], new Vector2(1.0f, 1.0f), new Vector2(0.0f, 0.0f), MOVE_TIME);
			// The web view object is removed at the start of closing, while the window is still
			// shrinking.
			Destroy(webViewObj);
			state = State.MAIL_WIN_OUT_WAIT;
			break;

		case State.MAIL_WIN_OUT_WAIT:
			if (unitMoveObject.IsMoveEnd() == true)
			{
				state = State.SCENE_END;
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		default:
			break;
		}
		return;
	}

	// 初期化
	public void Initialize()
	{
		state = State.MAIL_WIN_IN;

        usrEntry = UserParameter.Instance.GetEntry();
		// The OS string and device model are read once here and reused by every mail button.
		opName = SystemInfo.operatingSystem;
		deviceModel = SystemInfo.deviceModel;

        SE.Utility.userIdSerialize work = new SE.Utility.userIdSerialize();
        userId = work.getUserId(usrEntry);

		mobileType = "【Android】";
	}

	private void PrepareImg( byte[] image , string filePath )
	{
		// FileMode.Create overwrites any existing file at filePath with the given bytes.
		using (var output = new System.IO.BinaryWriter(System.IO.File.Open(filePath, System.IO.FileMode.Create)))
		{
			output.Write(image);
			output.Close();
		}
	}

	private void PrepareHTML(byte[] html)
	{
		// Writes to m_filePath, so that field must hold a path before this is called.
		using (var output = new System.IO.BinaryWriter(System.IO.File.Open(m_filePath, System.IO.FileMode.Create)))
		{
			output.Write(html);
			output.Close();
		}
	}

	// 終了したかどうか
	public bool IsActiveAndEnabled()
	{
		if (state == State.SCENE_END)
		{
			return false;
		}

		return true;
	}


	// 戻るボタンが押されたら
	public void OnBackButtonClick()
	{
		SoundManager.Instance.playSE(SoundManager.SE_OK);
		state = State.MAIL_WIN_OUT;
	}

	// ジュエル明細のボタンが押されたら
	public void OnJewlButton()
	{
		string name = usrEntry.user_name;
		string op = opName;
		string model = deviceModel;
		string mail1 = "mailto:support@mailhost.example?subject=";
		// The body starts with a request to fill in the form, followed by labelled lines for
		// player name, inquiry ID, OS version and device model.
		string mail2 = "&body=ご記入をお願いします。\n\nプレイヤー名："+ name + "\nお問い合わせＩＤ："+ userId + "\nOSバージョン："+ op + "\n機種："+ model;

		SoundManager.Instance.playSE(SoundManager.SE_OK);
		// The subject is the platform label followed by the category word; OpenURL passes the
		// whole mailto string to the platform.
		Application.OpenURL(mail1 + mobileType + "ジュエル" + mail2);
	}

	// 引継ぎコードのボタンが押されたら
	public void OnTakingOverButton()
	{
		string name = usrEntry.user_name;
		string op = opName;
		string model = deviceModel;
		string mail1 = "mailto:support@mailhost.example?subject=";
		string mail2 = "&body=ご記入をお願いします。\n\nプレイヤー名："+ name + "\nお問い合わせＩＤ："+ userId + "\nOSバージョン："+ op + "\n機種："+ model;

		SoundManager.Instance.playSE(SoundManager.SE_OK);
		// Same message as the other buttons, with the take-over category word in the subject.
		Application.OpenURL(mail1 + mobileType + "引継ぎ" + mail2);
	}

	// タワーのボタンが押されたら
	public void OnTowerButton()
	{
		string name = usrEntry.user_name;
		string op = opName;
		string model = deviceModel;
		string mail1 = "mailto:support@mailhost.example?subject=";
		string mail2 = "&body=ご記入をお願いします。\n\nプレイヤー名："+ name + "\nお問い合わせＩＤ："+ userId + "\nOSバージョン："+ op + "\n機種："+ model;

		SoundManager.Instance.playSE(SoundManager.SE_OK);
		// Same message, with the tower category word.
		Application.OpenURL(mail1 + mobileType + "タワー" + mail2);
	}

	// バトルのボタンが押されたら
	public void OnBattleButton()
	{
		string name = usrEntry.user_name;
		string op = opName;
		string model = deviceModel;
		string mail1 = "mailto:support@mailhost.example?subject=";
		string mail2 = "&body=ご記入をお願いします。\n\nプレイヤー名："+ name + "\nお問い合わせＩＤ："+ userId + "\nOSバージョン："+ op + "\n機種："+ model;

		SoundManager.Instance.playSE(SoundManager.SE_OK);
		// Same message, with the defence-battle category word.
		Application.OpenURL(mail1 + mobileType + "防衛戦" + mail2);
	}
	
	// その他のボタンが押されたら
	public void OnOtherButton()
	{
		string name = usrEntry.user_name;
		string op = opName;
		string model = deviceModel;
		string mail1 = "mailto:support@mailhost.example?subject=";
		string mail2 = "&body=ご記入をお願いします。\n\nプレイヤー名："+ name + "\nお問い合わせＩＤ："+ userId + "\nOSバージョン："+ op + "\n機種："+ model;

		SoundManager.Instance.playSE(SoundManager.SE_OK);
		// Same message, with the "other" category word.
		Application.OpenURL(mail1 + mobileType + "その他" + mail2);
	}
	
	// 要望のボタンが押されたら
	public void OnDemandButton()
	{
		string name = usrEntry.user_name;
		string op = opName;
		string model = deviceModel;
		string mail1 = "mailto:support@mailhost.example?subject=";
		string mail2 = "&body=ご記入をお願いします。\n\nプレイヤー名："+ name + "\nお問い合わせＩＤ："+ userId + "\nOSバージョン："+ op + "\n機種："+ model;

		SoundManager.Instance.playSE(SoundManager.SE_OK);
		// Same message, with the request category word.
		Application.OpenURL(mail1 + mobileType + "要望" + mail2);
	}
}
