/*
 * Shows a scrolling window with privacy-policy text. Initialize puts the first privacy entry into
 * privacyText[0] and sizes the scroll content to the height of privacyObj[2] straight away. Update
 * then runs a scale-in animation with the scroll view hidden. It resizes the content and moves the
 * scroll to the top when the animation ends and again one frame later, then waits. The back button
 * starts the scale-out, which ends in SCENE_END; callers detect that through IsActiveAndEnabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrivacyWin : MonoBehaviour {

	// 移動時間
	public const int MOVE_TIME = 10;

	// オブジェクト
	public const int OBJ_MINE = 0;         //  自分
	public const int BACK_BUTTON = 1;	   //  戻るボタン
	public const int SCROLL_VIEW = 3;      //  スクロールビュー
	public const int PRIVACY_OBJ_MAX = 4;    //  最大オブジェクト数

	/// <summary>
	/// Set to PRIVACY_IN by Initialize and advanced by Update and OnBackButtonClick.
	/// </summary>
	private State state;

	// オブジェクト
	public GameObject[] privacyObj;
	public GameObject content_obj;

	public Text[] privacyText;

	private SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();

	//状態
	public enum State
	{
		NONE = 0,

		PRIVACY_IN,
		PRIVACY_IN_WAIT,
		PRIVACY_IN_WAIT2,

		POLICY,

		PRIVACY_OUT,
		PRIVACY_OUT_WAIT,
		
		SCENE_END,
	};

	//自分のインスタンスを作りたい場合に呼び出して
	static public PrivacyWin makePrivacyWin(Transform t_parent)
	{
		GameObject obj = Resources.Load("Prefab/PrivacyWin") as GameObject;
		GameObject new_obj = Instantiate(obj) as GameObject;

		PrivacyWin inst = new_obj.GetComponent<PrivacyWin>();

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
		RectTransform sou;
		Vector2 temp = new Vector2();
		switch (state)
		{
		case State.PRIVACY_IN:
			// Linear scale tween from 0 to 1 over MOVE_TIME steps, with the position reset;
			// PRIVACY_IN_WAIT steps it each frame.
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(SE.Utility.MovePosition.MoveState.MoveLinier, privacyObj[OBJ_MINE], new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
			state = State.PRIVACY_IN_WAIT;
			// The scroll view stays hidden until the window reaches full size.
			privacyObj[SCROLL_VIEW].SetActive(false);
			break;

		case State.PRIVACY_IN_WAIT:
			if (unitMoveObject.IsMoveEnd() == true)
			{
				state = State.PRIVACY_IN_WAIT2;
				privacyObj[SCROLL_VIEW].SetActive(true);

				// Copies the height of privacyObj[2] into the content. For example, a text area
				// 1800 high gives content 1800 high, which lets the scroll reach the end of the
				// text.
				sou = privacyObj[2].GetComponent<RectTransform>();
				temp = content_obj.GetComponent<RectTransform>().sizeDelta;
				temp.y = sou.sizeDelta.y;
				content_obj.GetComponent<RectTransform>().sizeDelta = temp;

				temp = content_obj.GetComponent<RectTransform>().anchoredPosition;
				temp.y = 0.0f;
				content_obj.GetComponent<RectTransform>().anchoredPosition = temp;
			}
			else
			{
				unitMoveObject.CalcMoveValueGameObjectScale();
			}
			break;
		case State.PRIVACY_IN_WAIT2:
			// One frame later the height is read again, so a change made in that frame is applied
			// before the idle state.
			sou = privacyObj[2].GetComponent<RectTransform>();
			temp = content_obj.GetComponent<RectTransform>().sizeDelta;
			temp.y = sou.sizeDelta.y;
			content_obj.GetComponent<RectTransform>().sizeDelta = temp;

			temp = content_obj.GetComponent<RectTransform>().anchoredPosition;
			temp.y = 0.0f;
			content_obj.GetComponent<RectTransform>().anchoredPosition = temp;
			state = State.POLICY;
			break;

		case State.PRIVACY_OUT:
			// Shrinks the window from scale 1 to 0; PRIVACY_OUT_WAIT steps it until it finishes
			// and then sets SCENE_END.
			unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, privacyObj[OBJ_MINE], new Vector2(1.0f, 1.0f), new Vector2(0.0f, 0.0f), MOVE_TIME);
			state = State.PRIVACY_OUT_WAIT;
			break;

		case State.PRIVACY_OUT_WAIT:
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
		state = State.PRIVACY_IN;

		// GetPrivacyAll must return at least one entry; only the first entry's text is shown.
		DataBase.MstPrivacy[] info = Parameter.Instance.GetPrivacyAll();
		privacyText[0].text = info[0].message_content;

		RectTransform rt0 = privacyText[0].GetComponent<RectTransform>();

		RectTransform rt1 = privacyObj[2].GetComponent<RectTransform>();

		// The content is sized at once, before the first Update, from the height privacyObj[2] has
		// at this point; the Update passes then refresh it.
		Vector2 calc = content_obj.GetComponent<RectTransform>().sizeDelta;
		calc.y = rt1.sizeDelta.y;
		content_obj.GetComponent<RectTransform>().sizeDelta = calc;

		calc = content_obj.GetComponent<RectTransform>().anchoredPosition;
		// The scroll starts at the top.
		calc.y = 0.0f;
		content_obj.GetComponent<RectTransform>().anchoredPosition = calc;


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
		// This handler does not check the current state; any press starts the closing animation.
		SoundManager.Instance.playSE(SoundManager.SE_OK);
		state = State.PRIVACY_OUT;
	}
}
