/*
 * Shows a scrolling window with policy text. Initialize loads policy entry 1 into policyText[0],
 * and Update runs a scale-in animation with the scroll view hidden. The scroll content is sized to
 * match policyObj[2] three times: when the animation starts, when it ends, and one frame later.
 * Each pass re-reads the current height and moves the scroll back to the top. The back button
 * starts the scale-out, which ends in SCENE_END; callers see that through IsActiveAndEnabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Policy2Win : MonoBehaviour {
	// 移動時間
	public const int MOVE_TIME = 10;

	// オブジェクト
	public const int OBJ_MINE = 0;         //  自分
	public const int BACK_BUTTON = 1;	   //  戻るボタン
	public const int SCROLL_VIEW = 3;      //  スクロールビュー
	public const int POLICY_OBJ_MAX = 4;    //  最大オブジェクト数

	/// <summary>
	/// Set to POLICY_IN by Initialize and advanced by Update and OnBackButtonClick.
	/// </summary>
	private State state;

	// オブジェクト
	public GameObject[] policyObj;
	public GameObject content_obj;

	public Text[] policyText;

	private SE.Utility.MovePosition unitMoveObject = new SE.Utility.MovePosition();

	//状態
	public enum State
	{
		NONE = 0,

		POLICY_IN,
		POLICY_IN_WAIT,
		POLICY_IN_WAIT2,

		POLICY,

		POLICY_OUT,
		POLICY_OUT_WAIT,
		
		SCENE_END,
	};

	//自分のインスタンスを作りたい場合に呼び出して
	static public Policy2Win makePolicyWin(Transform t_parent)
	{
		GameObject obj = Resources.Load("Prefab/Policy2Win") as GameObject;
		GameObject new_obj = Instantiate(obj) as GameObject;

		Policy2Win inst = new_obj.GetComponent<Policy2Win>();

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
		case State.POLICY_IN:
			// Linear scale tween from 0 to 1 over MOVE_TIME steps, with the position reset;
			// POLICY_IN_WAIT steps it each frame.
			unitMoveObject.SetMoveValueForGameObjectScaleAndPositionZero(SE.Utility.MovePosition.MoveState.MoveLinier, policyObj[OBJ_MINE], new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f), MOVE_TIME);
			state = State.POLICY_IN_WAIT;
			policyObj[SCROLL_VIEW].SetActive(false);

			// The content height is copied from policyObj[2]; for example, a text block 1500 high
			// gives content 1500 high, so the scroll covers all of it.
			sou = policyObj[2].GetComponent<RectTransform>();
			temp = content_obj.GetComponent<RectTransform>().sizeDelta;
			temp.y = sou.sizeDelta.y;
			content_obj.GetComponent<RectTransform>().sizeDelta = temp;

			temp = content_obj.GetComponent<RectTransform>().anchoredPosition;
			// A y of 0 puts the scroll at the top of the content.
			temp.y = 0.0f;
			content_obj.GetComponent<RectTransform>().anchoredPosition = temp;
			break;

		case State.POLICY_IN_WAIT:
			// When the animation ends, the scroll view is shown and the content is sized again
			// from the current height of policyObj[2].
			if (unitMoveObject.IsMoveEnd() == true)
			{
				state = State.POLICY_IN_WAIT2;
				policyObj[SCROLL_VIEW].SetActive(true);

				sou = policyObj[2].GetComponent<RectTransform>();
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
		case State.POLICY_IN_WAIT2:
			// One frame after the scroll view is shown, the height is copied once more, so a size
			// that changed in that frame is picked up before the idle state.
			sou = policyObj[2].GetComponent<RectTransform>();
			temp = content_obj.GetComponent<RectTransform>().sizeDelta;
			temp.y = sou.sizeDelta.y;
			content_obj.GetComponent<RectTransform>().sizeDelta = temp;

			temp = content_obj.GetComponent<RectTransform>().anchoredPosition;
			temp.y = 0.0f;
			content_obj.GetComponent<RectTransform>().anchoredPosition = temp;
			state = State.POLICY;
			break;

		case State.POLICY_OUT:
			// Shrinks the window from scale 1 to 0; POLICY_OUT_WAIT steps the tween until it ends.
			unitMoveObject.SetMoveValueForGameObjectScale(SE.Utility.MovePosition.MoveState.MoveLinier, policyObj[OBJ_MINE], new Vector2(1.0f, 1.0f), new Vector2(0.0f, 0.0f), MOVE_TIME);
			state = State.POLICY_OUT_WAIT;
			break;

		case State.POLICY_OUT_WAIT:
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
		state = State.POLICY_IN;
		// Only policy entry 1 is shown, and its message text fills the first Text field.
		DataBase.MstPolicy policy = Parameter.Instance.GetPolicy(1);
		policyText[0].text = policy.message_content;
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
		// This handler does not check the current state, so a press during the opening animation
		// also starts closing.
		SoundManager.Instance.playSE(SoundManager.SE_OK);
		state = State.POLICY_OUT;
	}
}
